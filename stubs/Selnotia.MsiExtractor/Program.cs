// Stand-in for Selnotia.MsiExtractor.exe, which isn't part of this code and can't be had: extracts every
// file of each MSI into its target folder, handing on to msitools' msiextract.
// Arguments: pairs of "<msi file>" "<target folder>".
using System;
using System.Diagnostics;
using System.IO;

namespace Selnotia.MsiExtractor
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int failed = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                Directory.CreateDirectory(args[i + 1]);
                var startInfo = new ProcessStartInfo("msiextract", $"-C \"{args[i + 1]}\" \"{args[i]}\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };
                using (Process msiextract = Process.Start(startInfo))
                {
                    msiextract.StandardOutput.ReadToEnd();
                    msiextract.WaitForExit();
                    if (msiextract.ExitCode != 0)
                    {
                        Console.Error.WriteLine($"Could not extract {args[i]}");
                        failed++;
                    }
                }
            }
            return failed;
        }
    }
}
