/*
 * Takes a domain or email address typed by a user, reduces it to a bare ASCII host name, and
 * checks it in three groups: email authentication records, DNS protections, and the website's
 * HTTPS setup and security headers. Each check produces ScanItem entries that carry a score and a
 * maximum. DNS data comes from Q, which sends DNS-over-HTTPS JSON queries to the servers in
 * DohServers, one after another. Run first queries MX to confirm the domain exists and to see
 * whether it receives mail. It then starts every check at once and collects the items in a fixed
 * order. Finally it turns the summed scores into a percentage and a letter grade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace ZenvoVan
{
    /// <summary>Motorul de verificare.</summary>
    public static class Scanner
    {
        /// <summary>
        /// Sent as the User-Agent header on every request made by the clients that Client builds.
        /// </summary>
        private const string UA = "JalteVel-Scanner-Windows/1.1 (+https://scan.example)";

        /// <summary>
        /// Builds a client that sends no cookies, so nothing carries over from one probe to the
        /// next. follow switches automatic redirects on, with a limit of 10 hops, and sec is the
        /// total timeout for each request in seconds.
        /// </summary>
        private static HttpClient Client(bool follow, int sec)
        {
            // This OR changes the process-wide ServicePointManager setting, so it affects every
            // connection in the process, not just this client.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            // The try lets the TLS 1.3 assignment fail without stopping construction; when it
            // fails, TLS 1.2 from the line above stays enabled.
            try { ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls13; } catch { }
            var c = new HttpClient(new HttpClientHandler()
            {
                AllowAutoRedirect = follow, MaxAutomaticRedirections = 10, UseCookies = false,
            })
            { Timeout = TimeSpan.FromSeconds(sec) };
            c.DefaultRequestHeaders.UserAgent.ParseAdd(UA);
            return c;
        }
        /// <summary>
        /// The three clients are created once, when the type initializes, and are shared by all
        /// checks running at the same time. Dns and WebFollow follow redirects and wait up to 8 s.
        /// WebManual stops at each redirect so the code can inspect it, and waits up to 5 s.
        /// </summary>
        private static readonly HttpClient Dns = Client(true, 8);
        private static readonly HttpClient WebFollow = Client(true, 8);
        private static readonly HttpClient WebManual = Client(false, 5);

        // DoH, în ordine de preferință.
        private static readonly string[] DohServers = new[]
        {
            "https://cloudflare-dns.com/dns-query",
            "https://dns.google/resolve",
        };

        /// <summary>
        /// Turns a null fix or raw into an empty string, so later code can read Fix.Length or
        /// compare Raw without a null check.
        /// </summary>
        private static ScanItem It(string id, string group, string status, int score, int max,
                                   string title, string detail, string fix, string raw = "")
        {
            return new ScanItem
            {
                Id = id, Group = group, Status = status, Score = score, Max = max,
                Title = title, Detail = detail, Fix = fix ?? "", Raw = raw ?? "",
            };
        }

        public static string Normalize(string input)
        {
            if (string.IsNullOrWhiteSpace(input)) return null;
            var d = input.Trim().ToLowerInvariant();
            // Length cap applied before any regex work.
            if (d.Length > 300) return null;
            // Uses LastIndexOf, so only the text after the final '@' is kept.
            if (d.Contains("@")) d = d.Substring(d.LastIndexOf('@') + 1);
            d = Regex.Replace(d, @"^[a-z]+://", "");
            // Regex.Split always returns at least one element, so [0] is safe even when no
            // separator is found.
            d = Regex.Split(d, @"[/?#:\s]")[0];   // taie calea, portul și parametrii
            d = Regex.Replace(d, @"^www\.", "").TrimEnd('.');
            // IdnMapping converts Unicode labels to their ASCII "xn--" form; input it rejects
            // makes it throw, which is turned into null.
            try { d = new System.Globalization.IdnMapping().GetAscii(d); }
            catch { return null; }
            // Total length must be 4–253 characters. Each label must be 1–63 alphanumeric
            // characters, with hyphens allowed only inside. There must be at least one dot, and
            // the last label must start with a letter and be at least two characters long.
            if (!Regex.IsMatch(d, @"^(?=.{4,253}$)(?:[a-z0-9](?:[a-z0-9-]{0,61}[a-z0-9])?\.)+[a-z][a-z0-9-]{0,61}[a-z0-9]$"))
                return null;
            // Because of (^|\.), only whole labels at the end match: "firma.test" is rejected, but
            // "firmatest.ro" is accepted.
            if (Regex.IsMatch(d, @"(^|\.)(localhost|local|internal|lan|home|corp|test|example|invalid)$"))
                return null;
            return d;
        }

        // ─────────── DNS prin HTTPS (DoH) ───────────

        private sealed class DnsAns
        {
            /// <summary>
            /// The DNS response code from the JSON "Status" field; Run treats 3 as a name that does
            /// not exist.
            /// </summary>
            public int Status;
            public bool Ad;                       // validat DNSSEC de rezolver
            /// <summary>
            /// Holds only the "data" strings of records whose type matches the query, so, for
            /// example, CNAME steps in an A answer are left out.
            /// </summary>
            public List<string> Answers = new List<string>();
        }

        /// <summary>
        /// Record-type codes used to filter the Answer array. Passing a type not listed here throws
        /// KeyNotFoundException before any request is sent.
        /// </summary>
        private static readonly Dictionary<string, int> TypeNum = new Dictionary<string, int>
        {
            { "A", 1 }, { "CNAME", 5 }, { "MX", 15 }, { "TXT", 16 }, { "AAAA", 28 }, { "CAA", 257 },
        };

        /// <summary>
        /// Tries each DoH server in order and returns the first response that is both successful
        /// and parseable. If every server fails, it throws the last error, so callers see one
        /// exception only when all servers fail.
        /// </summary>
        private static async Task<DnsAns> Q(string name, string type)
        {
            int want = TypeNum[type];
            Exception last = null;
            // do=1 cere și indicatorul DNSSEC.
            foreach (var srv in DohServers)
            {
                try
                {
                    // The type is sent as its name ("TXT", "CAA"), while the numeric code in want
                    // is used only to filter the answer.
                    using (var req = new HttpRequestMessage(HttpMethod.Get,
                        srv + "?name=" + Uri.EscapeDataString(name) + "&type=" + type + "&do=1"))
                    {
                        // Requests the JSON answer format.
                        req.Headers.Accept.ParseAdd("application/dns-json");
                        using (var r = await Dns.SendAsync(req).ConfigureAwait(false))
                        {
                            // A non-success status is thrown here so that the catch below moves on
                            // to the next server.
                            if (!r.IsSuccessStatusCode)
                                throw new Exception("dns " + (int)r.StatusCode);
                            var js = new JavaScriptSerializer();
                            var body = await r.Content.ReadAsStringAsync().ConfigureAwait(false);
                            // JavaScriptSerializer returns JSON objects as Dictionary<string,
                            // object> and arrays as ArrayList, which is why Answer is cast to
                            // ArrayList below.
                            var j = js.Deserialize<Dictionary<string, object>>(body);
                            var a = new DnsAns
                            {
                                Status = Convert.ToInt32(j["Status"]),
                                Ad = j.ContainsKey("AD") && (bool)j["AD"],
                            };
                            if (j.ContainsKey("Answer"))
                            {
                                // If Answer is missing or not an array, the answer list stays
                                // empty instead of causing a failure.
                                var list = j["Answer"] as System.Collections.ArrayList;
                                if (list != null) foreach (Dictionary<string, object> ans in list)
                                    if (Convert.ToInt32(ans["type"]) == want)
                                        a.Answers.Add(Convert.ToString(ans["data"]));
                            }
                            return a;
                        }
                    }
                }
                catch (Exception ex) { last = ex; }
            }
            // last can be null only when DohServers is empty.
            throw last ?? new Exception("dns");
        }

        /// <summary>
        /// TXT data arrives quoted, and long records are split into several quoted strings. This
        /// strips the outer quotes and joins the pieces with nothing between them, so "v=spf1
        /// include:a.ro " "-all" becomes v=spf1 include:a.ro -all.
        /// </summary>
        private static string Txt(string d)
        {
            return Regex.Replace(Regex.Replace(d, @"^""|""$", ""), @"""\s*""", "");
        }

        // ─────────── Email ───────────

        private static async Task<ScanItem> Spf(string d)
        {
            // Only TXT records whose text begins with v=spf1, followed by whitespace or the end of
            // the text, count as SPF records.
            var spf = (await Q(d, "TXT")).Answers.Select(Txt)
                .Where(t => Regex.IsMatch(t, @"^v=spf1(\s|$)", RegexOptions.IgnoreCase)).ToList();
            if (spf.Count == 0) return It("spf", "email", "bad", 0, 15, "Lipsește SPF",
                "Domeniul nu spune lumii ce servere au voie să trimită email în numele lui. Oricine poate încerca să trimită mesaje care par de la voi.",
                "Adăugați o înregistrare TXT „v=spf1 … -all” cu serverele voastre de email (de ex. Microsoft 365: include:spf.protection.outlook.com).");
            // The raw field lists every SPF record found, one per line, so the user can see which
            // ones need merging.
            if (spf.Count > 1) return It("spf", "email", "bad", 3, 15, "Două sau mai multe SPF",
                "Există mai multe înregistrări SPF; serverele de email le consideră invalide pe toate.",
                "Uniți-le într-o singură înregistrare SPF.", string.Join("\n", spf));
            var s = spf[0];
            // Counts the mechanisms that need a DNS lookup in the record itself; records pulled in
            // through include are not expanded. Example: "v=spf1 include:x.ro a mx -all" counts
            // include:, a and mx, giving 3. The 'a' inside "all" is not counted because the next
            // character is 'l'.
            int lookups = Regex.Matches(s, @"\b(include:|a(?=[:\s/]|$)|mx(?=[:\s/]|$)|ptr|exists:|redirect=)", RegexOptions.IgnoreCase).Count;
            var qual = Regex.Match(s, @"([-~?+])?all\b", RegexOptions.IgnoreCase);
            // A missing qualifier before all counts as "+", and a record with no all at all gives
            // null.
            string q = qual.Success ? (qual.Groups[1].Success ? qual.Groups[1].Value : "+") : null;
            var item = It("spf", "email", "ok", 15, 15, "SPF strict",
                "Doar serverele voastre au voie să trimită email ca domeniul vostru; restul sunt respinse.", "", s);
            // The item starts out as a full 15/15; the qualifier then lowers it to 11 for ~all.
            if (q == "~") { item.Status = "warn"; item.Score = 11; item.Title = "SPF permisiv (~all)";
                item.Detail = "Mesajele de la servere necunoscute sunt doar marcate ca suspecte, nu respinse.";
                item.Fix = "Când ați verificat că toate serverele voastre sunt în listă, schimbați ~all în -all."; }
            else if (q == "?" || q == "+" || q == null) { item.Status = "bad"; item.Score = 4;
                item.Title = "SPF fără efect"; item.Detail = "Înregistrarea SPF nu blochează serverele străine, deci nu protejează aproape deloc.";
                item.Fix = "Terminați înregistrarea SPF cu -all."; }
            // Runs after the qualifier checks and replaces their title and text. It keeps the
            // lower score, so a record with +all and 12 lookups ends with 4, not 5.
            if (lookups > 10) { item.Status = "bad"; item.Score = Math.Min(item.Score, 5);
                item.Title = "SPF prea lung";
                item.Detail = string.Format("SPF face {0} căutări DNS; peste 10, serverele de email îl ignoră.", lookups);
                item.Fix = "Reduceți numărul de include-uri sau scoateți serviciile nefolosite."; }
            return item;
        }

        private static async Task<ScanItem> Dmarc(string d)
        {
            var a = await Q("_dmarc." + d, "TXT");
            // Only the first TXT record at _dmarc that starts with v=DMARC1 is used.
            string rec = a.Answers.Select(Txt).FirstOrDefault(t => Regex.IsMatch(t, @"^v=DMARC1", RegexOptions.IgnoreCase));
            if (rec == null) return It("dmarc", "email", "bad", 0, 20, "Lipsește DMARC",
                "Nu există nicio regulă care să spună ce se întâmplă cu emailurile false trimise în numele vostru. Așa se fac fraudele cu „factura cu IBAN schimbat”.",
                "Adăugați TXT la _dmarc: „v=DMARC1; p=none; rua=mailto:[adresa-voastră]”, urmăriți rapoartele 2–4 săptămâni, apoi treceți la p=quarantine și p=reject.");
            // Returns a tag's value, trimmed and lowercased, or "" if the tag is missing. The tag
            // name must come right after the start of the record or a ';', so asking for "p" does
            // not match the "p=" inside "sp=".
            Func<string, string> grab = k =>
            {
                var m = Regex.Match(rec, @"(?:^|;)\s*" + k + @"\s*=\s*([^;]+)", RegexOptions.IgnoreCase);
                return m.Success ? m.Groups[1].Value.Trim().ToLowerInvariant() : "";
            };
            string p = grab("p"); string rua = grab("rua");
            // A missing or non-numeric pct counts as 100.
            int parsed; int pct = int.TryParse(grab("pct"), out parsed) ? parsed : 100;
            ScanItem item;
            // reject gives 20 and quarantine gives 16. Any other p value, including none, an empty
            // value or an unknown word, gives 7 with a warning.
            if (p == "reject") item = It("dmarc", "email", "ok", 20, 20, "DMARC la nivel maxim (reject)",
                "Emailurile false în numele vostru sunt respinse de serverele destinatarilor.", "", rec);
            else if (p == "quarantine") item = It("dmarc", "email", "ok", 16, 20, "DMARC activ (quarantine)",
                "Emailurile false ajung în Spam la destinatari.", "Pasul final: p=reject, ca să fie respinse complet.", rec);
            else item = It("dmarc", "email", "warn", 7, 20, "DMARC doar în observare (p=none)",
                "Vedeți rapoarte, dar emailurile false în numele vostru încă ajung în Inbox.",
                "După 2–4 săptămâni de rapoarte curate, treceți la p=quarantine, apoi p=reject.", rec);
            // Trace: "v=DMARC1; p=quarantine; pct=50" scores 16, minus 3 for pct, minus 2 for the
            // missing rua, for a final 11. The pct deduction applies whenever p is not exactly
            // "none".
            if (pct < 100 && p != "none") { item.Score -= 3;
                item.Detail += string.Format(" Regula se aplică doar la {0}% din mesaje.", pct); }
            if (rua == "") { item.Score -= 2; item.Fix = (item.Fix.Length > 0 ? item.Fix + " " : "") +
                "Adăugați rua=mailto:… ca să primiți rapoartele."; }
            // Keeps the score from going below zero.
            item.Score = Math.Max(item.Score, 0);
            return item;
        }

        /// <summary>
        /// Common selector names to probe. A DKIM key is published at selector._domainkey.domain,
        /// and selectors cannot be listed, so only these names are checked.
        /// </summary>
        private static readonly string[] DkimSelectors = { "selector1", "selector2", "google", "default",
            "k1", "k2", "s1", "s2", "dkim", "mail", "smtp", "mxvault" };

        /// <summary>
        /// Queries every selector at the same time. A selector counts if one of its TXT records
        /// looks like a key, or, when none does, if the name has a CNAME. A failed lookup for one
        /// selector is ignored, so a DNS error counts as "not found" instead of stopping the scan.
        /// </summary>
        private static async Task<ScanItem> Dkim(string d)
        {
            var found = new List<string>();
            await Task.WhenAll(DkimSelectors.Select(async sel =>
            {
                string name = sel + "._domainkey." + d;
                try
                {
                    var t = (await Q(name, "TXT")).Answers;
                    bool hasKey = t.Any(a => Regex.IsMatch(Txt(a), @"v=DKIM1|p=", RegexOptions.IgnoreCase));
                    // The && skips the CNAME query when a key was already found.
                    bool hasCname = !hasKey && (await Q(name, "CNAME")).Answers.Count > 0;
                    // The lambdas run concurrently, so adding to the shared list is done under a
                    // lock.
                    if (hasKey || hasCname) { lock (found) { found.Add(sel); } }
                }
                catch { }
            }));
            // Selectors are sorted because the order in which they were found depends on which
            // query finished first.
            if (found.Count > 0) return It("dkim", "email", "ok", 10, 10, "Semnătură DKIM găsită",
                "Emailurile voastre sunt semnate digital, ca destinatarul să verifice că nu au fost modificate pe drum.", "",
                "selector: " + string.Join(", ", found.OrderBy(s => s)));
            return It("dkim", "email", "warn", 3, 10, "DKIM negăsit",
                "Nu am găsit semnătura digitală la selectoarele obișnuite. Poate folosiți un nume neobișnuit, sau poate lipsește.",
                "Activați DKIM în platforma de email (Microsoft 365: Defender → Email authentication → DKIM).");
        }

        /// <summary>
        /// Always returns exactly two items, one for MTA-STS and one for TLS reporting. A failure
        /// in either query propagates out of WhenAll to Run.
        /// </summary>
        private static async Task<ScanItem[]> MtaSts(string d)
        {
            var stsT = Q("_mta-sts." + d, "TXT");
            var rptT = Q("_smtp._tls." + d, "TXT");
            await Task.WhenAll(stsT, rptT);
            // Reading .Result is safe here because both tasks have already finished in WhenAll.
            bool sts = stsT.Result.Answers.Select(Txt).Any(t => Regex.IsMatch(t, @"^v=STSv1", RegexOptions.IgnoreCase));
            bool rpt = rptT.Result.Answers.Select(Txt).Any(t => Regex.IsMatch(t, @"^v=TLSRPTv1", RegexOptions.IgnoreCase));
            return new[]
            {
                sts ? It("mtasts", "email", "ok", 5, 5, "MTA-STS activ", "Emailurile către voi circulă doar criptat.", "", "")
                    : It("mtasts", "email", "info", 0, 5, "Fără MTA-STS",
                         "Emailurile către voi pot fi trimise și necriptate, dacă cineva interceptează traficul.",
                         "Publicați o politică MTA-STS (fișier pe mta-sts.domeniu + TXT _mta-sts)."),
                rpt ? It("tlsrpt", "email", "ok", 3, 3, "Rapoarte TLS active", "Primiți rapoarte dacă livrarea criptată eșuează.", "", "")
                    : It("tlsrpt", "email", "info", 0, 3, "Fără rapoarte TLS",
                         "Nu aflați dacă cineva încearcă să vă degradeze criptarea emailului.",
                         "Adăugați TXT _smtp._tls: „v=TLSRPTv1; rua=mailto:[adresa-voastră]”."),
            };
        }

        // ─────────── DNS ───────────

        private static async Task<ScanItem> Dnssec(string d)
        {
            // Uses the AD flag from an A query, which the resolver sets when it has validated the
            // answer with DNSSEC.
            return (await Q(d, "A")).Ad
                ? It("dnssec", "dns", "ok", 7, 7, "DNSSEC activ", "Răspunsurile DNS sunt semnate, deci nu pot fi falsificate pe drum.", "", "")
                : It("dnssec", "dns", "warn", 0, 7, "Fără DNSSEC",
                     "Adresa site-ului și a emailului poate fi falsificată în anumite rețele, trimițând oamenii spre un server fals.",
                     "Activați DNSSEC la furnizorul de domeniu (la Cloudflare e un singur buton).");
        }

        /// <summary>
        /// Walks up the name until one label remains, stopping before the top-level domain alone.
        /// For "shop.firma.ro" it queries shop.firma.ro and then firma.ro, but never ro. The first
        /// name that has CAA records wins, and the queries run one after another.
        /// </summary>
        private static async Task<ScanItem> Caa(string d)
        {
            string[] parts = d.Split('.');
            for (int i = 0; i < parts.Length - 1; i++)
            {
                string name = string.Join(".", parts.Skip(i));
                var a = await Q(name, "CAA");
                if (a.Answers.Count > 0) return It("caa", "dns", "ok", 3, 3, "CAA setat",
                    "Doar autoritățile alese de voi pot emite certificate HTTPS pentru domeniu.", "",
                    (name == d ? "" : "moștenit de la " + name + "\n") + string.Join("\n", a.Answers));
            }
            return It("caa", "dns", "info", 0, 3, "Fără CAA", "Orice autoritate de certificare poate emite un certificat pentru domeniul vostru.",
                "Adăugați o înregistrare CAA pentru autoritatea folosită (de ex. letsencrypt.org).");
        }

        // ─────────── Site-ul web ───────────

        private sealed class WebResp
        {
            /// <summary>
            /// Status is 0 and Msg is null when no HTTP response was received.
            /// </summary>
            public string Kind;     // ok | refused | tls | dead
            public int Status;
            /// <summary>
            /// The last URI actually requested, after automatic redirects.
            /// </summary>
            public Uri Final;
            /// <summary>
            /// Kept open so Web can read its headers later; each exit path in Web disposes it.
            /// </summary>
            public HttpResponseMessage Msg;
        }

        /// <summary>
        /// Asking only for headers means the page body is not downloaded. Status 2xx–3xx is ok.
        /// 525/526 is tls. 4xx, 503 and 511 are refused. Everything else is dead.
        /// </summary>
        private static async Task<WebResp> TryHttps(string host)
        {
            try
            {
                var r = await WebFollow.GetAsync("https://" + host + "/", HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                int code = (int)r.StatusCode;
                string kind = code >= 200 && code < 400 ? "ok"
                    : (code == 525 || code == 526) ? "tls"                       // Cloudflare: certificat invalid la origine
                    : ((code >= 400 && code < 500) || code == 503 || code == 511) ? "refused" // blocat (WAF, protecție anti-roboți)
                    : "dead";
                // The response is kept open, because Web later reads its headers from Msg and then disposes it.
                return new WebResp { Kind = kind, Status = code, Final = r.RequestMessage.RequestUri, Msg = r };
            }
            catch (HttpRequestException ex) when (ex.InnerException is WebException we && (
                we.Status == WebExceptionStatus.TrustFailure || we.Status == WebExceptionStatus.SecureChannelFailure))
            { return new WebResp { Kind = "tls" }; }
            catch { return new WebResp { Kind = "dead" }; }
        }

        /// <summary>Urmărește pe rând tot lanțul de redirecționări (nu doar primul salt):
        /// true = ajunge la https, false = rămâne pe http, null = n-am putut verifica.</summary>
        private static async Task<bool?> HttpLeadsToHttps(string host)
        {
            var url = new Uri("http://" + host + "/");
            for (int hop = 0; hop < 3; hop++)
            {
                HttpResponseMessage r;
                // Any network error or timeout on a hop means the result is unknown, not false.
                try { r = await WebManual.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false); }
                catch { return null; }
                int code = (int)r.StatusCode;
                if (code >= 200 && code < 300) { r.Dispose(); return false; } // merge efectiv pe HTTP simplu
                var loc = r.Headers.Location;
                r.Dispose();
                if (code < 300 || code >= 400 || loc == null) return null; // eroare/blocaj — nu raportăm
                // A relative Location header is resolved against the URL of the current hop.
                url = loc.IsAbsoluteUri ? loc : new Uri(url, loc);
                if (url.Scheme == "https") return true;
                // A redirect to any scheme other than http or https gives no verdict.
                if (url.Scheme != "http") return null;
            }
            return false; // cicluri sau prea multe salturi, tot http
        }

        /// <summary>
        /// Looks in the response headers first and then in the content headers. Several values are
        /// joined with ", ", and a missing header gives "", so callers can compare against "" or
        /// run a regex directly.
        /// </summary>
        private static string H(HttpResponseMessage r, string k)
        {
            IEnumerable<string> v;
            if (r.Headers.TryGetValues(k, out v)) return string.Join(", ", v);
            if (r.Content != null && r.Content.Headers.TryGetValues(k, out v)) return string.Join(", ", v);
            return "";
        }

        /// <summary>
        /// Probes the bare domain and its www host at the same time. It prefers an ok result, with
        /// the bare domain first, and falls back to a refused one. Headers are judged only on the
        /// chosen ok response.
        /// </summary>
        private static async Task<List<ScanItem>> Web(string d)
        {
            var o = new List<ScanItem>();
            var hosts = new[] { d, "www." + d };
            var probes = new[] { TryHttps(hosts[0]), TryHttps(hosts[1]) };
            await Task.WhenAll(probes);
            var results = new[] { probes[0].Result, probes[1].Result };

            int site = Array.FindIndex(results, x => x.Kind == "ok");
            if (site < 0) site = Array.FindIndex(results, x => x.Kind == "refused");
            if (site < 0)
            {
                if (results.Any(x => x.Kind == "tls")) o.Add(It("https", "web", "bad", 0, 10, "Certificat HTTPS invalid",
                    "Site-ul nu a putut fi deschis în siguranță: certificatul lipsește, a expirat sau nu se potrivește cu domeniul.",
                    "Reînnoiți sau reinstalați certificatul HTTPS al site-ului."));
                else
                {
                    bool plainOk = false;
                    // Only the bare domain is tried over plain HTTP, and redirects are not
                    // followed, so a site that redirects from http does not count as plain-only.
                    try { using (var p = await WebManual.GetAsync("http://" + d + "/", HttpCompletionOption.ResponseHeadersRead)) { int c = (int)p.StatusCode;
                        plainOk = c >= 200 && c < 300; } } catch { }
                    if (plainOk) o.Add(It("https", "web", "bad", 0, 10, "Site-ul merge doar necriptat (HTTP)",
                        "Site-ul răspunde pe http://, dar nu și pe https://. Tot ce scrie un vizitator poate fi citit pe drum.",
                        "Instalați un certificat HTTPS și redirecționați tot traficul spre https://."));
                    else o.Add(It("site", "web", "info", 0, 0, "Nu am putut deschide site-ul",
                        "Fie domeniul nu are site, fie site-ul nu a răspuns la timp. Nota ține cont doar de ce am putut verifica.",
                        "Dacă aveți site, încercați din nou peste câteva minute."));
                }
                foreach (var x in results) x.Msg?.Dispose();
                return o;
            }

            var res = results[site];
            string host = hosts[site];
            o.Add(It("https", "web", "ok", 10, 10, "Site pe HTTPS", "Conexiunea la site e criptată.", "",
                string.Format("{0} → {1} ({2})", host, res.Final?.Host, res.Status)));
            // The redirect check runs on the same host that was chosen above. A null result
            // (unknown) adds no item, and the warning has Max 0, so it does not change the score.
            var toHttps = await HttpLeadsToHttps(host);
            if (toHttps == false) o.Add(It("redirect", "web", "warn", 0, 0, "HTTP nu trimite automat la HTTPS",
                "Cine scrie adresa fără https:// poate ajunge pe varianta necriptată.",
                "Redirecționați permanent (301) tot traficul HTTP spre HTTPS."));

            // A refused site still gets the HTTPS points, but the headers of a refusal page are
            // not judged.
            if (res.Kind == "refused")
            {
                o.Add(It("blocked", "web", "info", 0, 0, "Site-ul a refuzat verificarea automată",
                    string.Format("Site-ul a răspuns cu codul {0} în loc de pagină (de obicei o protecție împotriva roboților), așa că nu am putut citi setările de protecție ale paginii. Nota ține cont doar de ce am putut verifica.", res.Status),
                    "Nu e nimic de reparat aici. Setările de protecție ale site-ului se pot verifica manual."));
                foreach (var x in results) x.Msg?.Dispose();
                return o;
            }

            var m = res.Msg;
            string hsts = H(m, "Strict-Transport-Security");
            string csp = H(m, "Content-Security-Policy");
            string xfo = H(m, "X-Frame-Options");
            var maxAge = Regex.Match(hsts, @"max-age=(\d+)", RegexOptions.IgnoreCase);
            // If there is no max-age, age is 0, which makes a header that is present count as too
            // short.
            long age = maxAge.Success ? long.Parse(maxAge.Groups[1].Value) : 0;
            // 15552000 seconds is 180 days. "max-age=31536000" passes, a shorter HSTS header
            // scores 3 as a warning, and no header scores 0.
            o.Add(hsts != "" && age >= 15552000
                ? It("hsts", "web", "ok", 7, 7, "HSTS activ", "Browserul nu mai acceptă niciodată varianta necriptată a site-ului.", "", hsts)
                : It("hsts", "web", hsts != "" ? "warn" : "bad", hsts != "" ? 3 : 0, 7,
                     hsts != "" ? "HSTS prea scurt" : "Lipsește HSTS",
                     "Fără HSTS, cineva din aceeași rețea Wi-Fi poate redirecționa vizitatorul spre o variantă falsă a site-ului.",
                     "Adăugați antetul Strict-Transport-Security: max-age=31536000; includeSubDomains."));

            if (csp != "")
            {
                // style-src directives are removed before the test, so inline styles do not make
                // the policy loose, while unsafe-inline, unsafe-eval or any '*' elsewhere does.
                // "default-src 'self'; style-src 'self' 'unsafe-inline'" scores 7. The fix text
                // below checks the full policy, so that example still gets the hint.
                bool loose = Regex.IsMatch(Regex.Replace(csp, @"style-src[^;]*", "", RegexOptions.IgnoreCase),
                    @"unsafe-inline|unsafe-eval|\*");
                o.Add(It("csp", "web", loose ? "warn" : "ok", loose ? 4 : 7, 7, "Politică de conținut (CSP)",
                    "Site-ul spune browserului ce coduri au voie să ruleze; asta oprește multe atacuri de tip cod injectat.",
                    csp.Contains("unsafe") ? "Politica permite cod inline; strângeți-o când puteți." : "",
                    csp.Length > 300 ? csp.Substring(0, 300) : csp));
            }
            else o.Add(It("csp", "web", "bad", 0, 7, "Lipsește politica de conținut (CSP)",
                "Dacă cineva reușește să strecoare cod pe site, browserul îl rulează fără întrebări.",
                "Adăugați antetul Content-Security-Policy, pornind de la default-src 'self'."));

            // Either header is enough: X-Frame-Options with DENY or SAMEORIGIN, or any
            // frame-ancestors directive in the CSP. An empty header never matches.
            bool framed = Regex.IsMatch(xfo, "DENY|SAMEORIGIN", RegexOptions.IgnoreCase)
                       || Regex.IsMatch(csp, "frame-ancestors", RegexOptions.IgnoreCase);
            o.Add(framed ? It("xfo", "web", "ok", 4, 4, "Protecție împotriva încadrării", "Site-ul nu poate fi ascuns într-o pagină străină ca să păcălească clickurile.", "", "")
                : It("xfo", "web", "warn", 0, 4, "Site-ul poate fi încadrat",
                     "O pagină falsă poate afișa site-ul vostru în interior și păcăli vizitatorul să apese unde nu trebuie.",
                     "Adăugați X-Frame-Options: DENY sau frame-ancestors 'none' în CSP."));

            o.Add(Regex.IsMatch(H(m, "X-Content-Type-Options"), "nosniff", RegexOptions.IgnoreCase)
                ? It("xcto", "web", "ok", 3, 3, "nosniff activ", "Browserul nu ghicește tipul fișierelor.", "", "")
                : It("xcto", "web", "warn", 0, 3, "Lipsește nosniff", "Browserul poate trata un fișier ca pe cod, chiar dacă nu e.",
                     "Adăugați X-Content-Type-Options: nosniff."));

            // Any non-empty Referrer-Policy value counts, whatever policy it names.
            o.Add(H(m, "Referrer-Policy") != ""
                ? It("referrer", "web", "ok", 3, 3, "Referrer-Policy setat", "Site-ul nu trimite altor site-uri adresele complete ale paginilor voastre.", "", "")
                : It("referrer", "web", "info", 0, 3, "Fără Referrer-Policy", "Alte site-uri pot vedea adresa exactă a paginii de unde vine vizitatorul.",
                     "Adăugați Referrer-Policy: strict-origin-when-cross-origin."));

            o.Add(H(m, "Permissions-Policy") != ""
                ? It("perm", "web", "ok", 3, 3, "Permissions-Policy setat", "Site-ul blochează accesul nefolosit la cameră, microfon și locație.", "", "")
                : It("perm", "web", "info", 0, 3, "Fără Permissions-Policy", "Nu e limitat ce funcții ale browserului (cameră, microfon) poate cere o pagină.",
                     "Adăugați Permissions-Policy: camera=(), microphone=(), geolocation=()."));

            string srv = H(m, "Server"), powered = H(m, "X-Powered-By");
            // A digit in Server is taken as a version number; any X-Powered-By value triggers the
            // item. Max is 0, so it only informs.
            if (Regex.IsMatch(srv, @"\d") || powered != "")
                o.Add(It("leak", "web", "info", 0, 0, "Site-ul își spune versiunea",
                        "Antetele arată ce program și ce versiune rulează site-ul; e o informație utilă pentru atacatori.",
                        "Ascundeți antetele Server / X-Powered-By.",
                        string.Join(" · ", new[] { srv, powered }.Where(s => s != ""))));

            // Disposes both probe responses, including the one that was not used.
            foreach (var x in results) x.Msg?.Dispose();
            return o;
        }

        // ─────────── Scor ───────────

        private static string Grade(int p)
        {
            // Example: a score of 74 gives "C", and 90 or more gives "A".
            if (p >= 90) return "A"; if (p >= 75) return "B"; if (p >= 60) return "C"; if (p >= 40) return "D"; return "F";
        }

        /// <summary>
        /// Any exception from the MX query or from any check throws away every partial result and
        /// returns only an error message. Ok is set only at the end.
        /// </summary>
        public static async Task<ScanResult> Run(string input)
        {
            var res = new ScanResult();
            string d = Normalize(input);
            if (d == null) { res.Error = "Scrie un domeniu valid, de exemplu firmata.ro, sau o adresă de email."; return res; }
            res.Domain = d;

            try
            {
                var mx = await Q(d, "MX");
                // DNS response code 3 means the name does not exist, so there is nothing further
                // to check.
                if (mx.Status == 3) { res.Error = "Domeniul nu există în DNS. Verifică dacă e scris corect."; return res; }
                // MX data such as "10 mx.firma.ro." is reduced to its last token without the
                // trailing dot, giving "mx.firma.ro".
                res.Mx = mx.Answers.Select(a => a.Split(' ').Last().TrimEnd('.')).ToList();
                // The null MX record "0 ." states that the domain accepts no mail.
                bool nullMx = mx.Answers.Any(a => Regex.IsMatch(a.Trim(), @"^0\s+\.$"));
                res.ReceivesMail = res.Mx.Count > 0 && !nullMx;

                // All seven tasks are started before any is awaited, so they run concurrently and
                // share the static clients.
                var tSpf = Spf(d); var tDmarc = Dmarc(d); var tDkim = Dkim(d);
                var tSts = MtaSts(d); var tSec = Dnssec(d); var tCaa = Caa(d); var tWeb = Web(d);
                await Task.WhenAll(tSpf, tDmarc, tDkim, tSts, tSec, tCaa, tWeb);
                // Items are added in this fixed order, not in the order the tasks finished.
                res.Checks.Add(tSpf.Result); res.Checks.Add(tDmarc.Result); res.Checks.Add(tDkim.Result);
                res.Checks.AddRange(tSts.Result); res.Checks.Add(tSec.Result);
                res.Checks.Add(tCaa.Result); res.Checks.AddRange(tWeb.Result);
            }
            catch
            {
                res.Error = "Nu am putut face verificarea acum. Verifică legătura la internet și mai încearcă o dată.";
                return res;
            }
            // For a domain that receives no mail, the DKIM, MTA-STS and TLS-report items are
            // removed from both the score and its maximum; SPF and DMARC stay.
            if (!res.ReceivesMail) res.Checks.RemoveAll(c => c.Id == "mtasts" || c.Id == "tlsrpt" || c.Id == "dkim");

            // Each score is capped at its Max. With every check present, the maxima add up to 100,
            // and without the three mail items they add up to 82.
            int max = res.Checks.Sum(c => c.Max), got = res.Checks.Sum(c => Math.Min(c.Score, c.Max));
            // Example: 61 of 82 is 74.39, which rounds to 74, giving grade C. Math.Round rounds
            // halves to even by default, so 74.5 gives 74.
            res.Score = max > 0 ? (int)Math.Round(got * 100 / (double)max) : 0;
            res.Grade = Grade(res.Score);
            res.Ok = true;
            return res;
        }
    }
}
