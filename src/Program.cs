/*
 * Runs in one of two modes. With "/autotest" and an output folder it needs no window: it runs the
 * local checks and a domain scan, then writes the HTML reports and a text listing into that
 * folder. With any other arguments it starts the Windows Forms interface on MainForm. In the test
 * mode the HTML comes from the same Raport methods the interface uses, and the listing puts one
 * line per result after the admin flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace ZenvoVan
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // Both conditions are needed because args[1] is the output folder. With only
            // "/autotest" the program falls through to the normal interface.
            if (args.Length >= 2 && args[0] == "/autotest")
            {
                // Mod test fără interfață: rulează verificările o dată, scrie raportul
                // identic cu cel salvat pe Desktop și o listă text. Pentru validare automată.
                var v = new Verificator();
                // Calls RuleazaStrat for indices 0 through 4 in order, so every layer has run
                // before Rezultate is read below.
                for (int i = 0; i < 5; i++) v.RuleazaStrat(i);
                // Passing false means no byte-order mark is written at the start of any of the
                // three output files.
                var utf8 = new UTF8Encoding(false);
                File.WriteAllText(Path.Combine(args[1], "autotest.html"),
                    Raport.Genereaza(v.Rezultate, "autotest"), utf8);
                var lines = new List<string> { "EsteAdmin=" + v.EsteAdmin };
                lines.AddRange(v.Rezultate.Select(r => string.Format(
                    "{0} | {1} | {2} | {3} | {4}", r.Strat, r.Verificare, r.Stare,
                    r.Masurat ? "M" : "D", r.Detaliu)));
                // The third argument is optional, so two arguments scan a fixed default domain.
                string dom = args.Length >= 3 ? args[2] : "vendor.example";
                // Blocks until the scan finishes. GetResult rethrows the task's own exception, not
                // one wrapped in AggregateException.
                var sc = Scanner.Run(dom).GetAwaiter().GetResult();
                lines.Add(string.Format("SCAN {0}: ok={1} {2} nota={3} {4}", dom,
                    sc.Ok, sc.Error, sc.Grade, sc.Score));
                lines.AddRange(sc.Checks.Select(c => string.Format(
                    "SCAN | {0} | {1} | {2} | {3}/{4} | {5}",
                    c.Group, c.Id, c.Status, c.Score, c.Max, c.Title)));
                // The scan HTML is written only on success, but the listing still gets the SCAN
                // line with Ok and Error.
                if (sc.Ok)
                    File.WriteAllText(Path.Combine(args[1], "autotest-scan.html"),
                        Raport.GenereazaScan(sc, "autotest"), utf8);
                File.WriteAllLines(Path.Combine(args[1], "autotest.txt"), lines, utf8);
                return;
            }

            // Both settings must be made before the first form is created, which is why they come
            // before Application.Run.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
