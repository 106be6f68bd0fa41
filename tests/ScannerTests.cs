/*
 * Drives Scanner.Run against test domains and checks the statuses, scores, titles and saved HTML
 * report it produces. Scan blocks on the async run so each test stays synchronous, and Item picks
 * the one check with a given Id. The last test runs the built program through Autotest with a
 * domain argument and reads the files it writes.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ZenvoVan.Tests
{
    /// <summary>
    /// These reach the stand-in resolvers and sites of stubs/ (started by stubs/doh.sh start),
    /// which answer from stubs/domains.json.
    /// </summary>
    public class ScannerTests
    {
        private static ScanResult Scan(string domeniu)
        {
            // GetAwaiter().GetResult() waits for the task and rethrows its exception directly, not
            // wrapped in an AggregateException.
            return Scanner.Run(domeniu).GetAwaiter().GetResult();
        }

        private static ScanItem Item(string domeniu, string id)
        {
            // Single fails the test if the check is missing or appears twice, so each case also
            // asserts that its Id is unique.
            return Scan(domeniu).Checks.Single(c => c.Id == id);
        }

        [Fact]
        public void DomeniulBineProtejatIaNotaASiRaportulSeSalveaza()
        {
            ScanResult r = Scan("firma-sigura.ro");
            Assert.True(r.Ok, r.Error);
            // Grade and score are compared as one tuple, so a failure shows both values.
            Assert.Equal(("A", 100), (r.Grade, r.Score));
            // The distinct groups are sorted before the comparison, so the order in which checks
            // come back does not matter.
            Assert.Equal(new[] { "dns", "email", "web" }, r.Checks.Select(c => c.Group).Distinct().OrderBy(g => g));
            Assert.All(r.Checks, c => Assert.Equal("ok", c.Status));
            // The report is written to disk and then removed in finally, even when an assertion
            // fails.
            string cale = Raport.SalveazaCu(Raport.GenereazaScan(r, "test"), "DradeLor-Scan-" + r.Domain);
            try
            {
                string html = File.ReadAllText(cale);
                Assert.Contains("firma-sigura.ro", html);
                Assert.Contains(">A</b>", html);
                Assert.Contains("100/100", html);
            }
            finally { File.Delete(cale); }
        }

        [Theory]
        [InlineData("firma-slaba.ro", "warn", 11, "SPF permisiv (~all)")]
        [InlineData("magazin-vechi.ro", "bad", 4, "SPF fără efect")]
        [InlineData("agentie-turism.ro", "bad", 5, "SPF prea lung")]
        [InlineData("doua-spf.ro", "bad", 3, "Două sau mai multe SPF")]
        [InlineData("fara-spf.ro", "bad", 0, "Lipsește SPF")]
        public void Spf(string domeniu, string stare, int scor, string titlu)
        {
            ScanItem spf = Item(domeniu, "spf");
            Assert.Equal((stare, scor, titlu), (spf.Status, spf.Score, spf.Title));
        }

        [Theory]
        [InlineData("agentie-turism.ro", "ok", 16, "")]
        [InlineData("magazin-vechi.ro", "ok", 13, "50%")]
        [InlineData("firma-slaba.ro", "warn", 5, "rua=mailto")]
        [InlineData("doua-spf.ro", "bad", 0, "_dmarc")]
        public void Dmarc(string domeniu, string stare, int scor, string text)
        {
            ScanItem dmarc = Item(domeniu, "dmarc");
            Assert.Equal((stare, scor), (dmarc.Status, dmarc.Score));
            // The expected text may be in either Detail or Fix, so the two are joined. The empty
            // string in the first case matches any check.
            Assert.Contains(text, dmarc.Detail + dmarc.Fix);
        }

        [Theory]
        [InlineData("magazin-vechi.ro", "dkim", "ok", "selector: selector1")]            // a CNAME to the provider
        [InlineData("shop.firma-sigura.ro", "caa", "ok", "moștenit de la firma-sigura.ro")]
        [InlineData("doar-http.ro", "https", "bad", "Site-ul merge doar necriptat (HTTP)")]
        [InlineData("agentie-turism.ro", "blocked", "info", "Site-ul a refuzat verificarea automată")]
        [InlineData("magazin-vechi.ro", "redirect", "warn", "HTTP nu trimite automat la HTTPS")]
        [InlineData("doua-spf.ro", "site", "info", "Nu am putut deschide site-ul")]
        public void Reguli(string domeniu, string id, string stare, string text)
        {
            ScanItem c = Item(domeniu, id);
            Assert.Equal(stare, c.Status);
            // The text is searched in Title and Raw together, so either field may carry it.
            Assert.Contains(text, c.Title + c.Raw);
        }

        [Fact]
        public void MxNulScoateVerificarilePrimirii()
        {
            ScanResult r = Scan("fara-email.ro");
            Assert.False(r.ReceivesMail);
            // Without mail reception, the dkim, mtasts and tlsrpt checks must be absent, and the
            // total must come to 78.
            Assert.DoesNotContain(r.Checks, c => c.Id == "dkim" || c.Id == "mtasts" || c.Id == "tlsrpt");
            Assert.Equal(78, r.Score);
        }

        [Theory]
        [InlineData("nu-exista-firma.ro", "Domeniul nu există")]
        [InlineData("abc", "Scrie un domeniu valid")]
        public void EroriDeDomeniu(string intrare, string eroare)
        {
            ScanResult r = Scan(intrare);
            Assert.False(r.Ok);
            // StartsWith allows the error to carry more text after its fixed opening.
            Assert.StartsWith(eroare, r.Error);
        }

        [Theory]
        [InlineData("ana@firma-slaba.ro", "firma-slaba.ro")]
        [InlineData("https://www.Firma-Slaba.ro/contact?x=1", "firma-slaba.ro")]
        [InlineData("firmă.ro", "xn--firm-3sa.ro")]
        public void NormalizeReduceLaDomeniu(string intrare, string domeniu)
        {
            // The cases cover three inputs: an address keeps only the part after @, a URL loses
            // its scheme, www, path and query and is lowercased, and a non-ASCII name becomes its
            // xn-- form.
            Assert.Equal(domeniu, Scanner.Normalize(intrare));
        }

        [Fact]
        public void AutotestCuUnDomeniuScrieRaportulScanarii()
        {
            string dir = Autotest.Ruleaza(Autotest.Stubs, "firma-slaba.ro");
            string[] linii = File.ReadAllLines(Path.Combine(dir, "autotest.txt"));
            // Lines are matched whole, including the two spaces before nota and the column
            // separators.
            Assert.Contains("SCAN firma-slaba.ro: ok=True  nota=F 36", linii);
            Assert.Contains("SCAN | email | spf | warn | 11/15 | SPF permisiv (~all)", linii);
            Assert.Contains("firma-slaba.ro", File.ReadAllText(Path.Combine(dir, "autotest-scan.html")));
        }
    }
}
