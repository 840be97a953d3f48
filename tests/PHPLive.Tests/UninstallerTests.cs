/*
 * Runs the uninstaller under mono with the stubs/windows-installer folder first on PATH, so the
 * MsiExec found there prints its command line. The test checks that exact output, the product code
 * and one newline, and a zero exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PHPLive.Tests
{
    public class UninstallerTests
    {
        [Fact]
        public void StartsWindowsInstallerForTheProductAndExitsCleanly()
        {
            string stubs = Path.Combine(WindowTest.RepositoryRoot, "stubs", "windows-installer");
            ProcessStartInfo start = new ProcessStartInfo("mono", "PHPLiveUninstaller.exe");
            start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.EnvironmentVariables["PATH"] = stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");

            using (Process uninstaller = Process.Start(start))
            {
                // Reads all output before WaitForExit, so a full pipe cannot stall the child.
                string output = uninstaller.StandardOutput.ReadToEnd();
                uninstaller.WaitForExit();

                Assert.Equal("MsiExec /I{E7629A2B-0F48-44C5-A0BE-8352CAAA4FC4}\n", output);
                Assert.Equal(0, uninstaller.ExitCode);
            }
        }
    }
}
