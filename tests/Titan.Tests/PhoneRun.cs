// Test helper: the app on the stand-in phone as its own process (a fresh process is a fresh app, as on Android),
// with its own data folder; returns the screen after the start and after each command.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Titan.Tests
{
    public static class PhoneRun
    {
        public static string NewHome()
        {
            string home = Path.Combine(Path.GetTempPath(), "titan-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            return home;
        }

        public static string[] Run(string home, params string[] commands)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + typeof(StandIn.Phone).Assembly.Location + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                UseShellExecute = false,
            };
            info.Environment["TITAN_HOME"] = home;
            using (Process process = Process.Start(info))
            {
                process.ErrorDataReceived += (s, e) => { };
                process.BeginErrorReadLine();
                System.Threading.Tasks.Task<string> output = process.StandardOutput.ReadToEndAsync();
                using (StreamWriter input = new StreamWriter(process.StandardInput.BaseStream, new UTF8Encoding(false)))
                {
                    foreach (string command in commands)
                    {
                        input.WriteLine(command);
                    }
                }
                if (!process.WaitForExit(120000))
                {
                    process.Kill(true);
                }
                List<string> screens = new List<string> { "" };
                foreach (string line in output.Result.Split('\n'))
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
                return screens.ToArray();
            }
        }
    }
}
