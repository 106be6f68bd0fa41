/*
 * Builds self-contained HTML pages, with inline CSS and script, from the local check results and
 * from a domain scan, and saves them to disk. Genereaza groups Rezultat items under each layer in
 * Verificator.Straturi order. It takes its summary numbers from Numara and adds clickable question
 * rows whose answers the page script adds to those numbers. GenereazaScan groups ScanItem entries
 * under three fixed headings and colours the score. Salveaza and SalveazaCu share the same folder
 * fallback and differ only in how the file name is built. Free text passes through E before it
 * reaches the markup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace ZenvoVan
{
    public static class Raport
    {
        /// <summary>
        /// Every name in Verificator.Straturi must be a key here, because Genereaza reads it with
        /// the indexer, which throws KeyNotFoundException for a missing layer.
        /// </summary>
        private static readonly Dictionary<string, string> CuloareStrat = new Dictionary<string, string>
        {
            {"Rețea","#1f6feb"},{"Dispozitive","#17a2b8"},{"Utilizatori","#8250df"},
            {"Familie","#fb8500"},{"Backup","#2da44e"}
        };

        /// <summary>
        /// Returns the badge label, text colour and background for a state. ATENTIE and ADMIN share
        /// the same colours, and any other value falls to the grey "Info" badge.
        /// </summary>
        private static (string text, string fg, string bg) Insigna(Stare s)
        {
            switch (s)
            {
                case Stare.OK: return ("În regulă", "#1a7f37", "#dafbe1");
                case Stare.ATENTIE: return ("De verificat", "#9a6700", "#fff8c5");
                case Stare.RISC: return ("Risc", "#cf222e", "#ffebe9");
                case Stare.ADMIN: return ("Necesită admin", "#9a6700", "#fff8c5");
                default: return ("Info", "#57606a", "#f6f8fa");
            }
        }

        /// <summary>
        /// Null becomes an empty string, so a missing detail renders as an empty cell. Constant
        /// colours and badge labels are inserted without it.
        /// </summary>
        private static string E(string s) { return WebUtility.HtmlEncode(s ?? ""); }

        /// <summary>
        /// The sequence is materialized once, so it is enumerated only a single time. ADMIN is
        /// counted together with ATENTIE, and states outside the three groups are counted nowhere.
        /// For example, RISC, ADMIN, OK and one other state give 1, 1, 1, so the totals can be less
        /// than the list length.
        /// </summary>
        public static void Numara(IEnumerable<Rezultat> r, out int risc, out int aten, out int ok)
        {
            var lista = r.ToList();
            risc = lista.Count(x => x.Stare == Stare.RISC);
            aten = lista.Count(x => x.Stare == Stare.ATENTIE || x.Stare == Stare.ADMIN);
            ok = lista.Count(x => x.Stare == Stare.OK);
        }

        /// <summary>
        /// Builds the layer sections first into sb, then inserts them into the page template along
        /// with the machine name, user name and the three counts from Numara.
        /// </summary>
        public static string Genereaza(List<Rezultat> rez, string versiune)
        {
            string computer = Environment.MachineName;
            string user = Environment.UserName;
            // Local time, day first. It is not encoded because the format yields only digits,
            // dots, a space and a colon.
            string data = DateTime.Now.ToString("dd.MM.yyyy HH:mm");
            int risc, aten, ok;
            Numara(rez, out risc, out aten, out ok);

            var sb = new StringBuilder();
            // Layers appear in Straturi order. A result whose Strat is not in that list never
            // appears on the page. Verificator.Intrebari must also have an entry for every layer.
            foreach (string strat in Verificator.Straturi)
            {
                sb.Append("<section class='layer'><h2 style='border-left:6px solid " + CuloareStrat[strat] + "'>" + E(strat) + "</h2>");
                sb.Append("<table>");
                // Where keeps the original order of rez within each layer.
                foreach (var r in rez.Where(x => x.Strat == strat))
                {
                    var (text, fg, bg) = Insigna(r.Stare);
                    // The tag tells apart values read automatically from checks that the user has
                    // to confirm.
                    string tag = r.Masurat
                        ? "<span class='tag measured'>măsurat</span>"
                        : "<span class='tag declared'>de verificat manual</span>";
                    sb.Append("<tr><td class='chk'>" + E(r.Verificare) + " " + tag + "</td>" +
                              "<td><span class='badge' style='color:" + fg + ";background:" + bg + "'>" + text + "</span></td>" +
                              "<td class='det'>" + E(r.Detaliu) + "</td></tr>");
                }
                // Întrebările interactive: clientul răspunde, se numără live în pagină.
                sb.Append("<tr class='qhead'><td colspan='3'>3 întrebări scurte (opțional) – ce nu se poate măsura automat</td></tr>");
                // Each question gets one .ans group of three buttons. Their data-v values ok, risc
                // and atentie are exactly the strings the page script counts.
                foreach (string q in Verificator.Intrebari[strat])
                    sb.Append("<tr><td class='chk'>" + E(q) + " <span class='tag declared'>răspunsul tău</span></td>" +
                              "<td colspan='2'><div class='ans'>" +
                              "<button type='button' data-v='ok'>Da</button>" +
                              "<button type='button' data-v='risc'>Nu</button>" +
                              "<button type='button' data-v='atentie'>Nu știu</button>" +
                              "</div></td></tr>");
                sb.Append("</table></section>");
            }

            // In this interpolated verbatim string, doubled braces are literal braces for CSS and
            // JavaScript, and single braces are C# holes, so any CSS added here must double its
            // braces. Each count is written both as visible text and as a data-b base. The script
            // recomputes from data-b on every click, so changing an answer never adds twice. For
            // example, with risc 2, two "Nu" answers show 4, and switching one to "Da" shows 3
            // risks and one more OK.
            return $@"<!DOCTYPE html>
<html lang='ro'><head><meta charset='utf-8'><meta name='viewport' content='width=device-width,initial-scale=1'>
<title>DradeLor iT – Verificare securitate în 5 straturi – {E(computer)}</title>
<style>
 :root{{--bleu:#000;--turc:#17a2b8}}
 *{{box-sizing:border-box}} body{{font-family:'Segoe UI',Arial,sans-serif;margin:0;background:#f6f8fa;color:#1b2733}}
 header{{background:var(--bleu);color:#fff;padding:24px 20px}}
 header h1{{margin:0 0 4px;font-size:20px}} header .sub{{opacity:.85;font-size:13px}}
 .wrap{{max-width:900px;margin:0 auto;padding:20px}}
 .sum{{display:flex;gap:12px;margin:16px 0 8px;flex-wrap:wrap}}
 .sum div{{flex:1;min-width:120px;background:#fff;border:1px solid #d0d7de;border-radius:10px;padding:12px;text-align:center}}
 .sum b{{display:block;font-size:22px}} .sum .risc b{{color:#cf222e}}
 .layer{{background:#fff;border:1px solid #d0d7de;border-radius:10px;margin:14px 0;overflow:hidden}}
 .layer h2{{margin:0;padding:12px 16px;font-size:16px;background:#fbfcfd}}
 table{{width:100%;border-collapse:collapse}} td{{padding:10px 16px;border-top:1px solid #eaeef2;vertical-align:top;font-size:14px}}
 .chk{{width:38%;font-weight:600}} .det{{color:#57606a}}
 .badge{{display:inline-block;padding:2px 10px;border-radius:999px;font-size:12px;font-weight:700;white-space:nowrap}}
 .tag{{display:inline-block;font-size:10px;padding:1px 6px;border-radius:4px;margin-left:6px;vertical-align:middle;font-weight:700}}
 .measured{{background:#ddf4ff;color:#0969da}} .declared{{background:#f0eefd;color:#8250df}}
 .qhead td{{background:#fbfcfd;font-weight:700;color:#57606a;font-size:13px}}
 footer{{max-width:900px;margin:10px auto 40px;padding:16px 20px;color:#57606a;font-size:13px}}
 .cta{{background:var(--turc);color:#fff;border-radius:10px;padding:16px 20px;margin:16px 0}}
 .cta a{{color:#fff;font-weight:700}}
 .cta .btn{{display:inline-block;margin:12px 0 4px;background:#fff;color:#0b3d5c;padding:10px 18px;border-radius:8px;text-decoration:none;font-weight:700}}
 .cta .btn:hover{{background:#e6f7fa}} .cta .alt{{margin-top:8px;font-size:13px;opacity:.9}}
 .ans button{{font:inherit;font-size:13px;border:1px solid #d0d7de;background:#fff;color:#1b2733;border-radius:6px;padding:4px 14px;margin:0 6px 4px 0;cursor:pointer}}
 .ans button:hover{{border-color:#8c959f}}
 .ans button.on[data-v=ok]{{background:#dafbe1;border-color:#1a7f37;color:#1a7f37;font-weight:700}}
 .ans button.on[data-v=risc]{{background:#ffebe9;border-color:#cf222e;color:#cf222e;font-weight:700}}
 .ans button.on[data-v=atentie]{{background:#fff8c5;border-color:#9a6700;color:#9a6700;font-weight:700}}
 .tools{{display:flex;justify-content:space-between;align-items:center;gap:12px;flex-wrap:wrap;color:#57606a;font-size:13px}}
 .tools button{{font:inherit;font-size:13px;border:1px solid #d0d7de;background:#fff;border-radius:6px;padding:6px 12px;cursor:pointer}}
 @media print{{.tools button,.cta .btn{{display:none}}.ans button:not(.on){{display:none}}body{{background:#fff}}}}
</style></head>
<body>
<header><div class='wrap' style='padding:0'><h1>DradeLor iT&reg; &middot; Verificare securitate în 5 straturi</h1>
<div class='sub'>Calculator: {E(computer)} &middot; Utilizator: {E(user)} &middot; {data} &middot; doar citire: nimic nu a fost modificat sau trimis</div></div></header>
<div class='wrap'>
 <div class='sum'>
   <div class='risc'><b id='nR' data-b='{risc}'>{risc}</b>Riscuri</div>
   <div><b id='nA' data-b='{aten}'>{aten}</b>De verificat</div>
   <div><b id='nO' data-b='{ok}'>{ok}</b>În regulă</div>
 </div>
 <div class='tools'><span><span class='tag measured'>măsurat</span> = citit automat de pe acest calculator &nbsp; <span class='tag declared'>de verificat manual</span> / <span class='tag declared'>răspunsul tău</span> = nu se poate măsura automat. <span id='nQ'></span></span><button type='button' id='print'>Salvează ca PDF / tipărește</button></div>
 {sb}
 <div class='cta'>Vrei o verificare completă, pe toate dispozitivele și pe firmă, cu raport și listă de priorități?<br>
 Vezi cât costă și programează evaluarea gratuită de 1 oră:<br>
 <a class='btn' href='https://quote.vendor.example'>Calculează oferta pe quote.vendor.example</a>
 <div class='alt'>Sau scrie-ne la <a href='mailto:contact@vendor.example'>contact@vendor.example</a></div></div>
</div>
<script>
(function(){{
  var gr = document.querySelectorAll('.ans');
  function upd(){{
    var r = +document.getElementById('nR').getAttribute('data-b');
    var a = +document.getElementById('nA').getAttribute('data-b');
    var o = +document.getElementById('nO').getAttribute('data-b');
    var n = 0;
    for (var i = 0; i < gr.length; i++) {{
      var v = gr[i].getAttribute('data-v');
      if (v) {{ n++; if (v === 'risc') r++; else if (v === 'atentie') a++; else if (v === 'ok') o++; }}
    }}
    document.getElementById('nR').textContent = r;
    document.getElementById('nA').textContent = a;
    document.getElementById('nO').textContent = o;
    var q = document.getElementById('nQ');
    if (q && gr.length) q.textContent = '| Ai răspuns la ' + n + ' din ' + gr.length + ' întrebări (răspunsurile rămân doar în această pagină).';
  }}
  for (var i = 0; i < gr.length; i++) {{
    gr[i].addEventListener('click', function(e){{
      var b = e.target.closest('button'); if (!b) return;
      var bs = this.querySelectorAll('button');
      for (var j = 0; j < bs.length; j++) bs[j].classList.remove('on');
      b.classList.add('on'); this.setAttribute('data-v', b.getAttribute('data-v')); upd();
    }});
  }}
  var p = document.getElementById('print'); if (p) p.addEventListener('click', function(){{ window.print(); }});
  upd();
}})();
</script>
<footer>Raport generat local de aplicația DradeLor iT&reg; Verificare securitate {E(versiune)}. Rezultatele sunt orientative și nu înlocuiesc o evaluare completă. Exemplu Servicii SA &middot; contact@vendor.example</footer>
</body></html>";
        }

        /// <summary>
        /// The file name uses the machine name and the time to the minute, so two saves in the same
        /// minute go to the same file name. The method tries Desktop, then Documents, then the temp
        /// folder, and returns the full path of the first write that succeeds.
        /// </summary>
        public static string Salveaza(string html)
        {
            string nume = string.Format("DradeLor-Raport-{0}-{1:yyyyMMdd-HHmm}.html", Environment.MachineName, DateTime.Now);

            // GetFolderPath can return an empty string when a special folder is unavailable, hence
            // the IsNullOrEmpty check below.
            string[] dirs = {
                Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                Path.GetTempPath()
            };
            foreach (var d in dirs)
            {
                try
                {
                    if (string.IsNullOrEmpty(d) || !Directory.Exists(d)) continue;
                    string cale = Path.Combine(d, nume);
                    File.WriteAllText(cale, html, new UTF8Encoding(false));
                    return cale;
                }
                catch { /* încearcă următorul director */ }
            }
            throw new IOException("Nu am putut salva raportul.");
        }

        /// <summary>
        /// Maps the scan status strings. "info" and any unrecognised status share the grey default.
        /// </summary>
        private static (string text, string fg, string bg) InsignaScan(string st)
        {
            switch (st)
            {
                case "ok": return ("În regulă", "#1a7f37", "#dafbe1");
                case "warn": return ("De îmbunătățit", "#9a6700", "#fff8c5");
                case "bad": return ("Risc", "#cf222e", "#ffebe9");
                default: return ("Info", "#57606a", "#f6f8fa");
            }
        }

        /// <summary>
        /// Checks render under three fixed groups, in the order email, dns, web. Items with any
        /// other Group value are not shown, and a group with no items produces no section at all.
        /// </summary>
        public static string GenereazaScan(ScanResult r, string versiune)
        {
            var grupe = new[] {
                new { key = "email", titlu = "Email", culoare = "#1f6feb" },
                new { key = "dns", titlu = "Domeniu (DNS)", culoare = "#8250df" },
                new { key = "web", titlu = "Site", culoare = "#2da44e" } };

            var sb = new StringBuilder();
            foreach (var g in grupe)
            {
                var items = r.Checks.Where(c => c.Group == g.key).ToList();
                if (items.Count == 0) continue;
                sb.Append("<section class='layer'><h2 style='border-left:6px solid " + g.culoare + "'>" + E(g.titlu) + "</h2><table>");
                foreach (var c in items)
                {
                    var (text, fg, bg) = InsignaScan(c.Status);
                    sb.Append("<tr><td class='chk'>" + E(c.Title) + "</td>" +
                              "<td><span class='badge' style='color:" + fg + ";background:" + bg + "'>" + text + "</span></td>" +
                              "<td class='det'>" + E(c.Detail));
                    // Fix and Raw are read through Length, so they must be non-null. An empty
                    // string leaves out the hint block or the raw block.
                    if (c.Fix.Length > 0)
                        sb.Append("<div class='fix'><b>Ce faceți:</b> " + E(c.Fix) + "</div>");
                    if (c.Raw.Length > 0)
                        sb.Append("<pre>" + E(c.Raw) + "</pre>");
                    sb.Append("</td></tr>");
                }
                sb.Append("</table></section>");
            }

            // At most the first five MX hosts are listed, joined with commas and encoded as one
            // string.
            string mx = r.ReceivesMail
                ? "Primește email prin: " + E(string.Join(", ", r.Mx.Take(5)))
                : "Domeniul nu primește email (verificările de primire au fost omise).";
            // Thresholds are 75 and up green, 60 to 74 amber, and below 60 red. For example, 74 is
            // amber and 75 is green.
            string culoareScor = r.Score >= 75 ? "#1a7f37" : (r.Score >= 60 ? "#9a6700" : "#cf222e");

            // The hole r.When:dd.MM.yyyy HH:mm applies a format inside the interpolation. mx is
            // already encoded, and Grade and Score are inserted as they are. The brace doubling
            // from Genereaza applies here too.
            return $@"<!DOCTYPE html>
<html lang='ro'><head><meta charset='utf-8'><meta name='viewport' content='width=device-width,initial-scale=1'>
<title>DradeLor iT – Scanare email și domeniu – {E(r.Domain)}</title>
<style>
 *{{box-sizing:border-box}} body{{font-family:'Segoe UI',Arial,sans-serif;margin:0;background:#f6f8fa;color:#1b2733}}
 header{{background:#000;color:#fff;padding:24px 20px}} header h1{{margin:0 0 4px;font-size:20px}} header .sub{{opacity:.85;font-size:13px}}
 .wrap{{max-width:900px;margin:0 auto;padding:20px}}
 .score{{display:flex;gap:20px;align-items:center;background:#fff;border:1px solid #d0d7de;border-radius:10px;padding:16px 20px;margin:8px 0 14px}}
 .score b{{font-size:44px;color:{culoareScor};line-height:1}} .score div{{color:#57606a;font-size:14px}}
 .layer{{background:#fff;border:1px solid #d0d7de;border-radius:10px;margin:14px 0;overflow:hidden}}
 .layer h2{{margin:0;padding:12px 16px;font-size:16px;background:#fbfcfd}}
 table{{width:100%;border-collapse:collapse}} td{{padding:10px 16px;border-top:1px solid #eaeef2;vertical-align:top;font-size:14px}}
 .chk{{width:30%;font-weight:600}} .det{{color:#57606a}} .fix{{margin-top:6px;color:#1b2733}}
 pre{{white-space:pre-wrap;word-break:break-all;font-size:12px;background:#f6f8fa;border-radius:6px;padding:8px;margin:6px 0 0;color:#57606a}}
 .badge{{display:inline-block;padding:2px 10px;border-radius:999px;font-size:12px;font-weight:700;white-space:nowrap}}
 .cta{{background:#000;color:#fff;border-radius:10px;padding:16px 20px;margin:16px 0}} .cta a{{color:#fff;font-weight:700}}
 .cta .btn{{display:inline-block;margin:12px 0 4px;background:#fff;color:#000;padding:10px 18px;border-radius:8px;text-decoration:none;font-weight:700}}
 footer{{max-width:900px;margin:10px auto 40px;padding:16px 20px;color:#57606a;font-size:13px}}
 @media print{{.cta .btn{{display:none}}body{{background:#fff}}}}
</style></head><body>
<header><div class='wrap' style='padding:0'><h1>DradeLor iT&reg; &middot; Scanare email și domeniu: {E(r.Domain)}</h1>
<div class='sub'>{r.When:dd.MM.yyyy HH:mm} &middot; doar informații publice (DNS și antetele site-ului)</div></div></header>
<div class='wrap'>
 <div class='score'><b>{r.Grade}</b><div><strong style='font-size:18px;color:#1b2733'>{r.Score}/100</strong><br>{mx}</div></div>
 {sb}
 <div class='cta'>Vrei să rezolvăm noi punctele de mai sus, pe email, domeniu și pe toate cele 5 straturi?<br>
 <a class='btn' href='https://quote.vendor.example'>Calculează oferta pe quote.vendor.example</a>
 <div style='margin-top:8px;font-size:13px'>Sau scrie-ne la <a href='mailto:contact@vendor.example'>contact@vendor.example</a></div></div>
</div>
<footer>Raport generat local de aplicația DradeLor iT&reg; Securitate {E(versiune)}. Rezultatele sunt orientative. Exemplu Servicii SA &middot; contact@vendor.example</footer>
</body></html>";
        }

        /// <summary>
        /// Uses the same three-folder fallback as Salveaza, but the caller's prefix plus the minute
        /// timestamp forms the whole file name.
        /// </summary>
        public static string SalveazaCu(string html, string prefix)
        {
            string nume = string.Format("{0}-{1:yyyyMMdd-HHmm}.html", prefix, DateTime.Now);

            string[] dirs = {
                Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                Path.GetTempPath()
            };
            foreach (var d in dirs)
            {
                try
                {
                    if (string.IsNullOrEmpty(d) || !Directory.Exists(d)) continue;
                    string cale = Path.Combine(d, nume);
                    File.WriteAllText(cale, html, new UTF8Encoding(false));
                    return cale;
                }
                catch { /* încearcă următorul director */ }
            }
            throw new IOException("Nu am putut salva raportul.");
        }
    }
}
