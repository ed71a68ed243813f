// Stand-in for Xamarin.Forms: Device, DependencyService, MessagingCenter, Command.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string Android = "Android";
        public const string iOS = "iOS";
        public const string UWP = "UWP";

        /// <summary>
        /// Always reports Android; Xamarin.Forms returns the platform the app is actually running
        /// on, so branches for iOS or UWP never run under this stub.
        /// </summary>
        public static string RuntimePlatform => Android;

        public static bool IsInvokeRequired => !MainLoop.IsMainThread;

        public static void BeginInvokeOnMainThread(Action action)
        {
            MainLoop.Post(action);
        }

        /// <summary>Runs the callback on the main loop every interval while it returns true.</summary>
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            MainLoop.StartTimer(interval, callback);
        }

        public static void OpenUri(Uri uri)
        {
            // Only writes a line through PhoneLog; Xamarin.Forms hands the URI to the platform to
            // open, for example in a browser.
            PhoneLog.Write("open " + uri);
        }

        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            // Fixed sizes that ignore targetElementType; Xamarin.Forms asks the platform for them,
            // so real values differ between platforms and element types.
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Header: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public static double GetNamedSize(NamedSize size, Element targetElement)
        {
            return GetNamedSize(size, targetElement?.GetType());
        }
    }

    public enum DependencyFetchTarget
    {
        GlobalInstance,
        NewInstance
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType)
        {
            Implementor = implementorType;
        }

        public Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly object s_lock = new object();
        static readonly List<Type> s_types = new List<Type>();
        static readonly Dictionary<Type, Type> s_mapped = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> s_instances = new Dictionary<Type, object>();
        static readonly HashSet<Assembly> s_scanned = new HashSet<Assembly>();

        public static void Register<T>() where T : class
        {
            lock (s_lock)
                if (!s_types.Contains(typeof(T)))
                    s_types.Add(typeof(T));
        }

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (s_lock)
            {
                s_mapped[typeof(T)] = typeof(TImpl);
                s_instances.Remove(typeof(T));
            }
        }

        public static void RegisterSingleton<T>(T instance) where T : class
        {
            lock (s_lock)
            {
                s_mapped[typeof(T)] = instance.GetType();
                s_instances[typeof(T)] = instance;
            }
        }

        /// <summary>The implementation registered for T (Register or [assembly: Dependency] in a loaded assembly); null if none.</summary>
        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            Type impl;
            lock (s_lock)
            {
                ScanAssemblies();
                object instance;
                if (fetchTarget == DependencyFetchTarget.GlobalInstance && s_instances.TryGetValue(typeof(T), out instance))
                    return (T)instance;
                if (!s_mapped.TryGetValue(typeof(T), out impl))
                    impl = s_types.LastOrDefault(t => typeof(T).IsAssignableFrom(t));
            }
            if (impl == null)
                return null;
            T created = (T)Activator.CreateInstance(impl, true);
            if (fetchTarget == DependencyFetchTarget.GlobalInstance)
            {
                lock (s_lock)
                {
                    object existing;
                    if (s_instances.TryGetValue(typeof(T), out existing))
                        return (T)existing;
                    s_instances[typeof(T)] = created;
                }
            }
            return created;
        }

        static void ScanAssemblies()
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic || !s_scanned.Add(a))
                    continue;
                foreach (DependencyAttribute attr in a.GetCustomAttributes<DependencyAttribute>())
                    if (attr.Implementor != null && !s_types.Contains(attr.Implementor))
                        s_types.Add(attr.Implementor);
            }
        }

        internal static void ClearInstances()
        {
            lock (s_lock)
                s_instances.Clear();
        }
    }

    public static class MessagingCenter
    {
        sealed class Subscription
        {
            public WeakReference Subscriber;
            public string Message;
            public Type SenderType;
            public Type ArgsType;
            public object Source;
            public Action<object, object> Callback;
        }

        static readonly List<Subscription> s_subscriptions = new List<Subscription>();

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
        {
            // A null callback is not rejected here and fails only when a message is delivered;
            // Xamarin.Forms throws ArgumentNullException at subscription.
            Add(subscriber, message, typeof(TSender), typeof(TArgs), source, (s, a) => callback((TSender)s, (TArgs)a));
        }

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        {
            Add(subscriber, message, typeof(TSender), null, source, (s, a) => callback((TSender)s));
        }

        static void Add(object subscriber, string message, Type senderType, Type argsType, object source, Action<object, object> callback)
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            lock (s_subscriptions)
                s_subscriptions.Add(new Subscription { Subscriber = new WeakReference(subscriber), Message = message, SenderType = senderType, ArgsType = argsType, Source = source, Callback = callback });
        }

        /// <summary>Delivers synchronously to every subscriber of this message, sender type and argument type.</summary>
        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
        {
            Deliver(sender, message, typeof(TSender), typeof(TArgs), args);
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            Deliver(sender, message, typeof(TSender), null, null);
        }

        static void Deliver(object sender, string message, Type senderType, Type argsType, object args)
        {
            List<Subscription> targets;
            lock (s_subscriptions)
            {
                s_subscriptions.RemoveAll(s => !s.Subscriber.IsAlive);
                targets = s_subscriptions.Where(s => s.Message == message && s.SenderType == senderType && s.ArgsType == argsType
                    && (s.Source == null || ReferenceEquals(s.Source, sender))).ToList();
            }
            foreach (Subscription s in targets)
            {
                bool stillThere;
                lock (s_subscriptions)
                    stillThere = s_subscriptions.Contains(s);
                if (stillThere)
                    s.Callback(sender, args);
            }
        }

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
        {
            Remove(subscriber, message, typeof(TSender), typeof(TArgs));
        }

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
        {
            Remove(subscriber, message, typeof(TSender), null);
        }

        static void Remove(object subscriber, string message, Type senderType, Type argsType)
        {
            lock (s_subscriptions)
                s_subscriptions.RemoveAll(s => ReferenceEquals(s.Subscriber.Target, subscriber) && s.Message == message && s.SenderType == senderType && s.ArgsType == argsType);
        }

        internal static void ClearSubscribers()
        {
            lock (s_subscriptions)
                s_subscriptions.Clear();
        }
    }

    public class Command : ICommand
    {
        readonly Action<object> _execute;
        readonly Func<object, bool> _canExecute;

        /// <summary>
        /// A null execute is wrapped in a lambda, so the null check below never sees it and the
        /// failure comes at Execute; Xamarin.Forms throws ArgumentNullException in this
        /// constructor.
        /// </summary>
        public Command(Action execute) : this(o => execute()) { }
        public Command(Action execute, Func<bool> canExecute) : this(o => execute(), o => canExecute()) { }

        public Command(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) { return _canExecute == null || _canExecute(parameter); }
        public void Execute(object parameter) { _execute(parameter); }
        public void ChangeCanExecute() { CanExecuteChanged?.Invoke(this, EventArgs.Empty); }
    }

    public sealed class Command<T> : Command
    {
        /// <summary>
        /// Casts the parameter directly, so a parameter of the wrong type throws; Xamarin.Forms
        /// checks the type first, skipping the action in Execute and returning false from
        /// CanExecute.
        /// </summary>
        public Command(Action<T> execute) : base(o => execute((T)o)) { }
        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute((T)o), o => canExecute((T)o)) { }
    }
}
