/*
 * Finds the repository root once, then starts the built executable under mono with its streams
 * redirected. It points the native library path at the stub directory or at nothing, and fails the
 * calling test unless the process exits with code zero.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace DLLtester.Tests
{
    /// runs the built DLLtester.exe with mono, as its users run it, and returns its standard output
    static class DLLtester
    {
        /// <summary>
        /// Declared before Shapefile because static initializers run in textual order and Shapefile
        /// reads Root.
        /// </summary>
        static readonly string Root = FindRoot();
        public static readonly string Shapefile = Path.Combine(Root, "tests", "data", "points.shp");

        public static string Run(string arguments, bool withLibrary = true)
        {
            var start = new ProcessStartInfo("mono", Path.Combine(Root, "src", "bin", "Debug", "net48", "DLLtester.exe") + " " + arguments)
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.Environment["LD_LIBRARY_PATH"] = withLibrary ? Path.Combine(Root, "stubs", "a2c32") : "";
            using var process = Process.Start(start)!;
            process.StandardInput.Close();
            // Reads standard error in the background so a full error pipe cannot block the child
            // while standard output is read to its end.
            process.BeginErrorReadLine();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Xunit.Assert.Equal(0, process.ExitCode);
            return output;
        }

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                dir = dir.Parent!;
            return dir.FullName;
        }
    }
}
