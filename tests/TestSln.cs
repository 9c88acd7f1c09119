/*
 * Finds the example/sample folder by walking up from the test binaries. Open copies every file in
 * it into a new, uniquely named temp folder and makes that copy the current solution with the
 * requested type, so each test works on its own copy.
 */
using System;
using System.IO;
using DALMELIO.Core;
using DALMELIO.Core.GEB7ServiceManager;

namespace DALMELIO.Tests
{
    /// <summary>A fresh copy of the example's sample solution, opened as the host opens one.</summary>
    static class TestSln
    {
        public static readonly string Sample = FindSample(AppDomain.CurrentDomain.BaseDirectory);

        static string FindSample(string dir)
        {
            string sample = Path.Combine(dir, "example", "sample");
            // Recurses into the parent until example/sample exists; past the root,
            // GetDirectoryName gives null and Path.Combine throws.
            return Directory.Exists(sample) ? sample : FindSample(Path.GetDirectoryName(dir));
        }

        public static string Open(SlnEnum type = SlnEnum.投标文件制作)
        {
            string dir = Path.Combine(Path.GetTempPath(), "dalmelio-test-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(Sample, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(dir, file.Substring(Sample.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            SlnService.CurrentSln = new Sln(dir);
            SlnService.SlnType = type;
            return dir;
        }
    }
}
