using System;
using System.Diagnostics;
using System.IO;

namespace ZenvoVan.Tests
{
    /// <summary>
    /// Runs the built program as users run it: mono ZenvoVan.exe /autotest OUTDIR [domain], with
    /// the registry and netsh stand-ins of stubs/ (or copies of them) in its environment.
    /// </summary>
    internal static class Autotest
    {
        public static readonly string Stubs = CautaStubs();

        private static string CautaStubs()
        {
            DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(d.FullName, "stubs"))) d = d.Parent;
            return Path.Combine(d.FullName, "stubs");
        }

        public static string DosarNou()
        {
            string d = Path.Combine(Path.GetTempPath(), "zenvovan-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        /// <summary>
        /// Returns the output folder; stubs is the folder that holds registry/ and netsh.
        /// </summary>
        public static string Ruleaza(string stubs, string domeniu = null, string oneDrive = null)
        {
            string iesire = DosarNou();
            ProcessStartInfo psi = new ProcessStartInfo("mono",
                $"\"{typeof(Verificator).Assembly.Location}\" /autotest \"{iesire}\"" + (domeniu == null ? "" : " " + domeniu))
            {
                UseShellExecute = false,
            };
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(stubs, "registry");
            psi.EnvironmentVariables["PATH"] = stubs + ":" + Environment.GetEnvironmentVariable("PATH");
            if (oneDrive != null) psi.EnvironmentVariables["OneDrive"] = oneDrive;
            using (Process p = Process.Start(psi))
            {
                if (!p.WaitForExit(60000)) { p.Kill(); throw new TimeoutException("autotest"); }
                if (p.ExitCode != 0) throw new Exception("autotest exit " + p.ExitCode);
            }
            return iesire;
        }
    }
}
