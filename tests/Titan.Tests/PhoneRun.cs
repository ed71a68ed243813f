// Test helper: the app on the stand-in phone as its own process (a fresh process is a fresh app, as on Android),
// with its own data folder; returns the screen after the start and after each command.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Titan.Tests
{
    /// <summary>
    /// Runs the app as a separate process per call, so each call starts it fresh; screens come back
    /// in order, the start first.
    /// </summary>
    public static class PhoneRun
    {
        /// <summary>
        /// Each call gives a new empty folder, so the app starts as if just installed; passing the
        /// same folder to later runs keeps its settings and login.
        /// </summary>
        public static string NewHome()
        {
            string home = Path.Combine(Path.GetTempPath(), "titan-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            return home;
        }

        // Points the app at the server (login page, Nastavenia) and adds the account "Firma" (CID 12345678); then `then`.
        public static string[] Account(string url, params string[] then)
        {
            // Seven commands, so after the start (screen 0) they take screens 1-7.
            return new[] { "tap BtnSettings", "type TxEndpoint " + url, "tap BtnSave", "tap BtnCIDAdd", "type TxName Firma", "type TxCID 12345678", "tap BtnSave" }
                .Concat(then).ToArray();
        }

        // As Account, then logs in (the administrator unless another user is named); the screens of `then` start at index 11.
        public static string[] Login(string url, params string[] then)
        {
            return LoginAs(url, "spravca", "Spravca123", then);
        }

        public static string[] LoginAs(string url, string user, string password, params string[] then)
        {
            return Account(url, new[] { "type TxUsername " + user, "type TxPassword " + password, "tap BtnLogin" }.Concat(then).ToArray());
        }

        public static string[] Run(string home, params string[] commands)
        {
            return Run(home, -1, null, commands);
        }

        // As Run, and action runs on the test's side once the first `after` commands have been done (no screen of its own).
        public static string[] Run(string home, int after, Action action, params string[] commands)
        {
            // Runs the phone's assembly with dotnet, so every call is a new process.
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + typeof(StandIn.Phone).Assembly.Location + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                UseShellExecute = false,
            };
            // Environment starts as a copy of this process's environment, so a TITAN_NETWORK set
            // by a test reaches the app too.
            info.Environment["TITAN_HOME"] = home;
            StringBuilder output = new StringBuilder();
            int echoes = 0;
            using (Process process = Process.Start(info))
            {
                // Standard error is read and dropped so a full pipe never stalls the app.
                process.ErrorDataReceived += (s, e) => { };
                process.OutputDataReceived += (s, e) =>
                {
                    lock (output)
                    {
                        // Null marks the end of the stream.
                        if (e.Data == null) return;
                        output.Append(e.Data).Append('\n');
                        // The app echoes each command it takes as a "> " line; the count tells how
                        // far it has got.
                        if (e.Data.StartsWith("> ")) echoes++;
                        Monitor.PulseAll(output);
                    }
                };
                process.BeginErrorReadLine();
                process.BeginOutputReadLine();
                // No BOM, which would otherwise come before the first command. Closing the writer
                // ends the app's input after the last command.
                using (StreamWriter input = new StreamWriter(process.StandardInput.BaseStream, new UTF8Encoding(false)))
                {
                    // Runs one step past the last command, so after == commands.Length puts the
                    // action after all of them; after = -1 never matches.
                    for (int i = 0; i <= commands.Length; i++)
                    {
                        if (i == after)
                        {
                            // A no-op whose echo, the (i+1)th, shows that every earlier command
                            // has been handled.
                            input.WriteLine("wait 0");
                            input.Flush();
                            // The one-second timeout re-checks HasExited, so an app that dies
                            // before echoing doesn't hang the test.
                            lock (output)
                            {
                                while (echoes <= i && !process.HasExited) Monitor.Wait(output, 1000);
                            }
                            action();
                        }
                        if (i < commands.Length) input.WriteLine(commands[i]);
                    }
                }
                // Two minutes at most; Kill(true) also ends child processes.
                if (!process.WaitForExit(120000))
                {
                    process.Kill(true);
                }
                // Without a timeout this also waits until the output handler has the last lines.
                process.WaitForExit();
                // Screen 0 is what was printed before the first echo; each echo opens the next
                // screen, so command k shows on screen k + 1.
                List<string> screens = new List<string> { "" };
                foreach (string line in output.ToString().Split('\n'))
                {
                    if (line.StartsWith("> "))
                    {
                        screens.Add("");
                    }
                    else
                    {
                        screens[screens.Count - 1] += line + "\n";
                    }
                }
                // Drops the screen of "wait 0", so later commands keep index k + 1.
                if (after >= 0 && screens.Count > after + 1) screens.RemoveAt(after + 1);
                return screens.ToArray();
            }
        }
    }
}
