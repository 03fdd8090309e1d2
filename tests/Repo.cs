using System;
using System.Diagnostics;
using System.IO;

namespace Jalbevio.Tests
{
    /// <summary>Finds the programs built beside the tests and runs them under Mono.</summary>
    static class Repo
    {
        public static readonly string Root = FindRoot();

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Jalbevio.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>The program's own output folder, built in the same configuration as the tests.</summary>
        public static string ProgramPath(string folder, string exe)
        {
            string testsDir = Path.Combine(Root, "tests");
            string rel = AppDomain.CurrentDomain.BaseDirectory.Substring(testsDir.Length).TrimStart('/', '\\');
            return Path.Combine(Root, folder, rel, exe);
        }

        public static int Run(string exe, string args, out string output, params string[] env)
        {
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            for (int i = 0; i + 1 < env.Length; i += 2)
                psi.EnvironmentVariables[env[i]] = env[i + 1];
            using (var p = Process.Start(psi))
            {
                // Both streams are read in the background, so the timeout applies to a program that does not end.
                var err = p.StandardError.ReadToEndAsync();
                var @out = p.StandardOutput.ReadToEndAsync();
                if (!p.WaitForExit(60000)) { p.Kill(); throw new TimeoutException(exe); }
                output = @out.Result + err.Result;
                return p.ExitCode;
            }
        }
    }
}
