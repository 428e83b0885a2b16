using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Gives each test a new temp folder, removed after it, and runs a program as a child process.
    /// </summary>
    public abstract class TempFolder : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        protected TempFolder()
        {
            Directory.CreateDirectory(Folder);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        protected static string Built(string fileName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
        }

        /// <summary>
        /// Runs the program in workingFolder; an environment value of null removes that variable.
        /// </summary>
        protected static int Run(string fileName, string arguments, string workingFolder, IDictionary<string, string> environment, out string output)
        {
            var start = new ProcessStartInfo(fileName, arguments)
            {
                WorkingDirectory = workingFolder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            foreach (var variable in environment)
            {
                if (variable.Value == null)
                    start.EnvironmentVariables.Remove(variable.Key);
                else
                    start.EnvironmentVariables[variable.Key] = variable.Value;
            }
            using (var process = Process.Start(start))
            {
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
