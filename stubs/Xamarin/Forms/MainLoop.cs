// Stand-in for Xamarin.Forms' main thread (Android Looper): a pumped SynchronizationContext with timers, plus the phone's log.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Xamarin.Forms.Internals
{
    public static class MainLoop
    {
        sealed class PumpContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                MainLoop.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (ManualResetEventSlim done = new ManualResetEventSlim())
                {
                    Exception error = null;
                    MainLoop.Post(() =>
                    {
                        try { d(state); }
                        catch (Exception ex) { error = ex; }
                        finally { done.Set(); }
                    });
                    done.Wait();
                    if (error != null)
                        throw error;
                }
            }

            public override void OperationStarted() { Interlocked.Increment(ref s_outstanding); }
            public override void OperationCompleted() { Interlocked.Decrement(ref s_outstanding); }
            public override SynchronizationContext CreateCopy() { return this; }
        }

        sealed class Timer
        {
            public TimeSpan Interval;
            public DateTime Due;
            public Func<bool> Callback;
        }

        sealed class HttpObserver : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this, name => name == "System.Net.Http.Request" || name == "System.Net.Http.Response");
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.Request")
                    Interlocked.Increment(ref s_http);
                else if (e.Key == "System.Net.Http.Response")
                {
                    Interlocked.Decrement(ref s_http);
                    Signal.Set();
                }
            }

            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }

        static readonly object s_lock = new object();
        static readonly Queue<Action> s_queue = new Queue<Action>();
        static readonly List<Timer> s_timers = new List<Timer>();
        static readonly AutoResetEvent Signal = new AutoResetEvent(false);
        static readonly PumpContext s_context = new PumpContext();
        static int s_mainThreadId = -1;
        static int s_outstanding;
        static int s_http;
        static IDisposable s_httpSubscription;

        /// <summary>How long nothing may be posted before the loop counts as idle.</summary>
        public static int QuietMilliseconds { get; set; } = 150;

        public static SynchronizationContext Context => s_context;

        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == s_mainThreadId;

        public static bool IsInstalled => s_mainThreadId != -1;

        /// <summary>Makes the calling thread the main thread and installs the pumping context on it.</summary>
        public static void Install()
        {
            s_mainThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(s_context);
            if (s_httpSubscription == null)
                s_httpSubscription = DiagnosticListener.AllListeners.Subscribe(new HttpObserver());
        }

        /// <summary>Clears posted work, timers, open dialogs, MessagingCenter subscriptions and DependencyService instances for a fresh app start.</summary>
        public static void Reset()
        {
            lock (s_lock)
            {
                s_queue.Clear();
                s_timers.Clear();
            }
            Interlocked.Exchange(ref s_outstanding, 0);
            lock (Dialog.Open)
                Dialog.Open.Clear();
            MessagingCenter.ClearSubscribers();
            DependencyService.ClearInstances();
        }

        public static void Post(Action action)
        {
            if (action == null)
                return;
            lock (s_lock)
                s_queue.Enqueue(action);
            Signal.Set();
        }

        /// <summary>Counts work a stand-in runs in the background, so RunUntilIdle waits for it.</summary>
        public static void WorkStarted() { Interlocked.Increment(ref s_outstanding); }
        public static void WorkCompleted() { Interlocked.Decrement(ref s_outstanding); Signal.Set(); }

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            if (callback == null)
                return;
            if (interval < TimeSpan.FromMilliseconds(1))
                interval = TimeSpan.FromMilliseconds(1);
            lock (s_lock)
                s_timers.Add(new Timer { Interval = interval, Due = DateTime.UtcNow + interval, Callback = callback });
            Signal.Set();
        }

        /// <summary>Runs the posted work and the due timers once; true if anything ran.</summary>
        static bool RunPending()
        {
            bool any = false;
            while (true)
            {
                Action a;
                lock (s_lock)
                {
                    if (s_queue.Count == 0)
                        break;
                    a = s_queue.Dequeue();
                }
                Run(a);
                any = true;
            }
            List<Timer> due = new List<Timer>();
            DateTime now = DateTime.UtcNow;
            lock (s_lock)
            {
                foreach (Timer t in s_timers)
                    if (t.Due <= now)
                        due.Add(t);
                foreach (Timer t in due)
                    s_timers.Remove(t);
            }
            foreach (Timer t in due)
            {
                bool again = false;
                Run(() => again = t.Callback());
                any = true;
                if (again)
                {
                    t.Due = DateTime.UtcNow + t.Interval;
                    lock (s_lock)
                        s_timers.Add(t);
                }
            }
            return any;
        }

        /// <summary>
        /// An exception thrown by posted work or a timer callback is only written to PhoneLog and
        /// the loop goes on; on Android's real main thread an unhandled exception ends the app.
        /// </summary>
        static void Run(Action a)
        {
            if (SynchronizationContext.Current != s_context && IsMainThread)
                SynchronizationContext.SetSynchronizationContext(s_context);
            try
            {
                a();
            }
            catch (Exception ex)
            {
                PhoneLog.Write("unhandled exception: " + ex.GetType().FullName + ": " + ex.Message);
            }
        }

        static TimeSpan UntilNextTimer(TimeSpan cap)
        {
            lock (s_lock)
            {
                DateTime now = DateTime.UtcNow;
                foreach (Timer t in s_timers)
                {
                    TimeSpan d = t.Due - now;
                    if (d < cap)
                        cap = d < TimeSpan.Zero ? TimeSpan.Zero : d;
                }
            }
            return cap;
        }

        /// <summary>Pumps until nothing was posted for QuietMilliseconds and no tracked background work remains (or the time is up).</summary>
        public static void RunUntilIdle(int maxMilliseconds = 10000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            long lastActivity = 0;
            while (sw.ElapsedMilliseconds < maxMilliseconds)
            {
                if (RunPending())
                {
                    lastActivity = sw.ElapsedMilliseconds;
                    continue;
                }
                bool busy = Volatile.Read(ref s_outstanding) > 0 || Volatile.Read(ref s_http) > 0;
                if (!busy && sw.ElapsedMilliseconds - lastActivity >= QuietMilliseconds)
                    return;
                Signal.WaitOne(UntilNextTimer(TimeSpan.FromMilliseconds(20)));
            }
        }

        /// <summary>Pumps in real time for the given time; timers fire.</summary>
        public static void Wait(TimeSpan time)
        {
            DateTime end = DateTime.UtcNow + time;
            while (true)
            {
                RunPending();
                TimeSpan left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                    break;
                Signal.WaitOne(UntilNextTimer(left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50)));
            }
            RunPending();
        }
    }

    /// <summary>What a person would notice outside the app's screens (opened addresses, toasts, vibration, app exit...).</summary>
    public static class PhoneLog
    {
        static readonly List<string> s_lines = new List<string>();

        public static void Write(string line)
        {
            lock (s_lines)
                s_lines.Add(line);
        }

        public static List<string> TakeAll()
        {
            lock (s_lines)
            {
                List<string> all = new List<string>(s_lines);
                s_lines.Clear();
                return all;
            }
        }
    }
}
