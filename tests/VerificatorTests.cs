/*
 * Runs Verificator both in process and through the built program, then checks result counts,
 * states and the generated report. Stare finds the single autotest.txt line for a layer and check
 * and returns its state column. One autotest case first edits a private copy of the stubs folder
 * to flip individual settings, then checks that each flip changes exactly the expected result.
 */
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace ZenvoVan.Tests
{
    public class VerificatorTests
    {
        private static string Stare(string[] linii, string strat, string verificare)
        {
            // Split('|')[2] is the third field, so "Rețea | Firewall | RISC | ..." gives "RISC"
            // after Trim. Single fails if the pair is missing or listed twice.
            return linii.Single(l => l.StartsWith(strat + " | " + verificare + " | ")).Split('|')[2].Trim();
        }

        [Fact]
        public void VerificareaCelorCinciStraturiSalveazaRaportul()
        {
            // As the window's worker thread does it: the five layers, then the report saved.
            Verificator v = new Verificator();
            for (int i = 0; i < 5; i++) v.RuleazaStrat(i);
            string cale = Raport.Salveaza(Raport.Genereaza(v.Rezultate, "test"));
            try
            {
                string html = File.ReadAllText(cale);
                // 14 is 3 + 4 + 3 + 1 + 3, one result per check across the five layers.
                Assert.Equal(14, v.Rezultate.Count);
                Assert.All(v.Rezultate, r => Assert.Contains(r.Strat, Verificator.Straturi));
                foreach (string strat in Verificator.Straturi)
                {
                    Assert.Contains(">" + WebUtility.HtmlEncode(strat) + "</h2>", html);
                    Assert.Equal(3, Verificator.Intrebari[strat].Length);
                    foreach (string q in Verificator.Intrebari[strat]) Assert.Contains(WebUtility.HtmlEncode(q), html);
                }
                // Splitting on the Da button text yields one more piece than there are
                // occurrences; 15 is five layers times three questions each.
                Assert.Equal(15, html.Split(new[] { "data-v='ok'>Da</button>" }, System.StringSplitOptions.None).Length - 1);
                Raport.Numara(v.Rezultate, out int risc, out int aten, out int ok);
                // The expected counts come from Raport.Numara on the same results, so the
                // assertions hold whatever states this machine produces.
                Assert.Contains($"id='nR' data-b='{risc}'", html);
                Assert.Contains($"id='nA' data-b='{aten}'", html);
                Assert.Contains($"id='nO' data-b='{ok}'", html);
            }
            finally { File.Delete(cale); }
        }

        [Fact]
        public void NumaraAdaugaAdminLaDeVerificatSiLasaInfoDeoparte()
        {
            var stari = new[] { ZenvoVan.Stare.ADMIN, ZenvoVan.Stare.INFO, ZenvoVan.Stare.RISC, ZenvoVan.Stare.ATENTIE, ZenvoVan.Stare.OK };
            Raport.Numara(stari.Select(s => new Rezultat { Stare = s }), out int risc, out int aten, out int ok);
            // ADMIN is added to ATENTIE and INFO is counted nowhere, so these five states give
            // risc 1, atentie 2 and ok 1.
            Assert.Equal((1, 2, 1), (risc, aten, ok));
        }

        [Fact]
        public void FaraDrepturiDeAdministratorPuncteleDeRestaurareCerAdmin()
        {
            // EsteAdmin is set after the constructor and overrides what the token said, which
            // forces both admin-dependent checks down their non-admin paths.
            Verificator v = new Verificator { EsteAdmin = false };
            v.RuleazaStrat(2);
            v.RuleazaStrat(4);
            Assert.Equal(ZenvoVan.Stare.OK, v.Rezultate.Single(r => r.Verificare == "Drepturi de administrator").Stare);
            Assert.Equal(ZenvoVan.Stare.ADMIN, v.Rezultate.Single(r => r.Verificare == "Puncte de restaurare").Stare);
        }

        [Fact]
        public void AutotestScrieRaportulSiListaFaraScanareaDomeniuluiImplicit()
        {
            string dir = Autotest.Ruleaza(Autotest.Stubs);
            string[] linii = File.ReadAllLines(Path.Combine(dir, "autotest.txt"));
            Assert.True(File.Exists(Path.Combine(dir, "autotest.html")));
            Assert.False(File.Exists(Path.Combine(dir, "autotest-scan.html")));
            Assert.StartsWith("EsteAdmin=", linii[0]);
            // Exactly 14 lines begin with a layer name followed by " | ", one per check.
            Assert.Equal(14, linii.Count(l => Verificator.Straturi.Any(s => l.StartsWith(s + " | "))));
            // From stubs/registry (the public profile off, Windows 10, UAC on) and stubs/netsh (WPA2).
            Assert.Equal("RISC", Stare(linii, "Rețea", "Firewall"));
            Assert.Equal("OK", Stare(linii, "Rețea", "Wi-Fi"));
            Assert.Equal("RISC", Stare(linii, "Dispozitive", "Sistem de operare"));
            Assert.Equal("OK", Stare(linii, "Utilizatori", "UAC"));
            // The default run still writes a SCAN line; its domain is rejected as invalid, and no
            // scan HTML is written.
            Assert.Contains(linii, l => l.StartsWith("SCAN vendor.example: ok=False Scrie un domeniu valid"));
        }

        [Fact]
        public void RegulileCitescRegistrulSiNetsh()
        {
            // A fresh copy of the stubs folder is made, so the edits below leave the shared folder
            // unchanged.
            string stubs = Autotest.DosarNou();
            foreach (string f in Directory.GetFiles(Autotest.Stubs, "*", SearchOption.AllDirectories))
            {
                string t = stubs + f.Substring(Autotest.Stubs.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(t));
                File.Copy(f, t);
            }
            string hklm = Path.Combine(stubs, "registry", "LocalMachine");
            string fw = Path.Combine(hklm, "system/currentcontrolset/services/sharedaccess/parameters/firewallpolicy/publicprofile/values.xml");
            // Changing the public profile's 0 to 1 leaves no profile off, so Firewall becomes OK.
            File.WriteAllText(fw, File.ReadAllText(fw).Replace(">0<", ">1<"));
            string uac = Path.Combine(hklm, "software/microsoft/windows/currentversion/policies/system/values.xml");
            // Every int value of 1 in the Policies\System values becomes 0, which turns EnableLUA
            // off and makes UAC RISC.
            File.WriteAllText(uac, File.ReadAllText(uac).Replace("type=\"int\">1<", "type=\"int\">0<"));
            // Deleting the Windows NT key makes Valoare throw inside SistemOperare.
            Directory.Delete(Path.Combine(hklm, "software/microsoft/windows nt"), true);
            string wlan = Path.Combine(stubs, "netsh-wlan.txt");
            // With Open on the Authentication line, the Wi-Fi check gives RISC.
            File.WriteAllText(wlan, File.ReadAllText(wlan).Replace("WPA2-Personal", "Open"));

            // OneDrive points at the stubs copy, which is an existing folder, so CopieAutomata
            // reports OK.
            string[] linii = File.ReadAllLines(Path.Combine(Autotest.Ruleaza(stubs, oneDrive: stubs), "autotest.txt"));
            Assert.Equal("OK", Stare(linii, "Rețea", "Firewall"));
            Assert.Equal("RISC", Stare(linii, "Rețea", "Wi-Fi"));
            Assert.Equal("RISC", Stare(linii, "Utilizatori", "UAC"));
            // A missing key is reported as not read, and the other checks still run.
            Assert.Equal("ATENTIE", Stare(linii, "Dispozitive", "Sistem de operare"));
            Assert.Equal("OK", Stare(linii, "Backup", "Copie automată a fișierelor"));
        }
    }
}
