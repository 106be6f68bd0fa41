/*
 * Builds a fixed-size window with three tabs: a read-only check of this computer across five
 * layers, a public email and domain check, and an offer and contact page. The computer check runs
 * on a background thread that calls the checker one layer at a time. It posts every label,
 * progress and colour change back through UI and ends in Gata, which shows the totals and opens
 * the saved report. The domain check awaits Scanner.Run on the thread pool, then lists the results
 * worst first and saves a report. Small static helpers build the repeated columns, labels, links
 * and buttons, so all pages share one look.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace ZenvoVan
{
    /// <summary>
    /// Un singur formular cu mai multe pagini. Verificarea rulează pe un
    /// fir separat ca formularul să nu îngheațe; progresul este raportat invers prin BeginInvoke.
    /// </summary>
    public sealed class MainForm : Form
    {
        /// <summary>
        /// Width in pixels at which text paragraphs wrap; the progress bar and the layer table use
        /// it too. Para turns it into a maximum label width.
        /// </summary>
        private const int W = 600;

        private static readonly Color Negru = Color.Black;
        private static readonly Color Text1 = Color.FromArgb(27, 39, 51);
        /// <summary>
        /// Colour of the row whose layer is being checked at the moment.
        /// </summary>
        private static readonly Color Turc = Color.FromArgb(23, 162, 184);
        private static readonly Color Gri = Color.FromArgb(87, 96, 106);

        /// <summary>
        /// Status colours: Verde, Galben and Rosu mark fine, needs attention and risk, both on the
        /// layer rows and on the domain grade.
        /// </summary>
        private static readonly Color Verde = Color.FromArgb(26, 127, 55);
        private static readonly Color Galben = Color.FromArgb(154, 103, 0);
        private static readonly Color Rosu = Color.FromArgb(207, 34, 46);

        /// <summary>
        /// One colour per layer, indexed 0–4. Together with TextPas, stareStrat and the progress
        /// bar maximum, these five-element tables must stay in step with the loops that count to 5.
        /// </summary>
        private static readonly Color[] CuloriStrat =
        {
            Color.FromArgb(31, 111, 235),
            Color.FromArgb(23, 162, 184),
            Color.FromArgb(130, 80, 223),
            Color.FromArgb(251, 133, 0),
            Color.FromArgb(45, 164, 78),
        };

        /// <summary>
        /// Step text shown above the progress bar while the layer with the same index is being
        /// checked.
        /// </summary>
        private static readonly string[] TextPas =
        {
            "Verific rețeaua (router, firewall, Wi-Fi)…",
            "Verific dispozitivul (sistem, actualizări, antivirus, criptare)…",
            "Verific utilizatorii (conturi și drepturi de administrator)…",
            "Verific protecția pentru familie (filtrare conținut periculos)…",
            "Verific backup-ul (copii de siguranță)…",
        };

        public static readonly string Versiune =
            "v" + Assembly.GetExecutingAssembly().GetName().Version.ToString(3);

        private TabControl tabs;
        private Panel paginaAcord;
        private Panel paginaProgres;
        private CheckBox chkAcord;
        private Button btnStart;
        private Button btnRaport;
        private Button btnOferta;
        private Button btnInchide;
        private Label lblPas;
        private Label lblRezumat;
        private ProgressBar bara;
        /// <summary>
        /// One status label per layer row. They are created in ConstruiesteProgres and rewritten by
        /// callbacks posted from the worker thread.
        /// </summary>
        private readonly Label[] stareStrat = new Label[5];
        /// <summary>
        /// Path of the last saved report. It stays null until a check saves one, and the
        /// open-report button does nothing while it is null.
        /// </summary>
        private string caleRaport;

        public MainForm()
        {
            Text = "DradeLor iT Securitate";
            // Dpi scaling against a 96 DPI baseline makes the fixed pixel sizes below grow on
            // high-DPI screens.
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoScaleDimensions = new SizeF(96F, 96F);
            Font = new Font("Segoe UI", 10F);
            BackColor = Color.White;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(680, 640);
            // The icon is cosmetic, so if it cannot be extracted the window keeps the default
            // icon.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            tabs = new TabControl { Dock = DockStyle.Fill, Padding = new Point(16, 6), Font = new Font("Segoe UI Semibold", 10) };
            tabs.TabPages.Add(PaginaCalculator());
            tabs.TabPages.Add(PaginaScan());
            tabs.TabPages.Add(PaginaOferta());
            // The Fill tab control is added before the Top header on purpose. WinForms docks the
            // last-added control first, so the header claims the top strip and the tabs fill what
            // is left; reversing the two would let the tabs cover the header area.
            Controls.Add(tabs);
            Controls.Add(Antet());
        }

        private Control Antet()
        {
            Panel p = new Panel { Dock = DockStyle.Top, Height = 88, BackColor = Negru };
            PictureBox logo = new PictureBox
            {
                SizeMode = PictureBoxSizeMode.Zoom,
                Location = new Point(20, 12),
                Size = new Size(60, 64),
            };
            // A missing or unreadable logo.png resource makes the load throw. The catch leaves the
            // picture box empty, and the header still shows its text.
            try
            {
                using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("logo.png"))
                    logo.Image = Image.FromStream(s);
            }
            catch { }
            p.Controls.Add(logo);
            p.Controls.Add(new Label
            {
                Text = "DradeLor iT® Securitate",
                ForeColor = Color.White,
                Font = new Font("Segoe UI Semibold", 17),
                AutoSize = true,
                Location = new Point(92, 14),
            });
            p.Controls.Add(new Label
            {
                Text = "Securitate IT ca fundație, nu ca reacție  ·  5 straturi",
                ForeColor = Color.FromArgb(208, 208, 208),
                AutoSize = true,
                Location = new Point(95, 52),
            });
            return p;
        }

        /// <summary>
        /// Common tab page look; each page builder adds one Coloana to the page it returns.
        /// </summary>
        private static TabPage Pagina(string titlu)
        {
            return new TabPage(titlu)
            {
                BackColor = Color.White,
                Padding = new Padding(20, 16, 20, 12),
                Font = new Font("Segoe UI", 10),
            };
        }

        private TabPage PaginaCalculator()
        {
            TabPage t = Pagina("Calculatorul tău");
            // The progress panel must be built first, because that assigns paginaProgres, which is
            // hidden right after. Both panels fill the same tab, so only one is visible at a time.
            t.Controls.Add(ConstruiesteProgres());
            t.Controls.Add(ConstruiesteAcord());
            paginaProgres.Visible = false;
            return t;
        }

        private Control ConstruiesteAcord()
        {
            paginaAcord = new Panel { Dock = DockStyle.Fill };
            FlowLayoutPanel f = Coloana();

            f.Controls.Add(Para("Verifică în câteva secunde cât de bine este protejat acest " +
                                "calculator, pe cele 5 straturi de securitate.", W, bold: true));
            f.Controls.Add(Para("✔  Doar CITEȘTE setările. Nu modifică nimic pe calculator.\n" +
                                "✔  Nu trimite date nicăieri. Raportul rămâne pe calculatorul tău, pe Desktop.\n" +
                                "✔  În raport găsești și 3 întrebări opționale pe fiecare strat, pentru ce nu se poate " +
                                "măsura automat.", W, top: 10));
            // A checker instance is created here only to read EsteAdmin, once, when the form is
            // built. The warning paragraph appears only when the program runs without
            // administrator rights.
            if (!new Verificator().EsteAdmin)
            {
                f.Controls.Add(Para("Notă: rulezi fără drepturi de administrator. O verificare (punctele de " +
                    "restaurare) va apărea ca „necesită admin”. Restul funcționează normal.",
                    W, top: 10, culoare: Galben, dim: 9));
            }

            chkAcord = new CheckBox
            {
                Text = "Sunt de acord să fie verificat acest calculator (doar citire).",
                AutoSize = true,
                Margin = new Padding(0, 18, 0, 0),
                Font = new Font("Segoe UI Semibold", 10),
            };
            // Start stays disabled until the consent box is ticked, and unticking it disables
            // Start again. The handler can reference btnStart because it only runs after the
            // button below has been created.
            chkAcord.CheckedChanged += (s, e) => { btnStart.Enabled = chkAcord.Checked; };
            f.Controls.Add(chkAcord);

            btnStart = Buton("Pornește verificarea", Negru, Color.White, 240);
            btnStart.Margin = new Padding(0, 16, 0, 0);
            btnStart.Enabled = false;
            btnStart.Click += (s, e) => Porneste();
            f.Controls.Add(btnStart);

            LinkLabel lnk = Link("Politica de confidențialitate", "https://scan.firma-demo.example/confidentialitate.html");
            lnk.Margin = new Padding(0, 22, 0, 0);
            f.Controls.Add(lnk);
            f.Controls.Add(Para("Firma Demo S.R.L. · contact@firma-demo.example · " + Versiune,
                                W, top: 6, culoare: Gri, dim: 8.5F));

            paginaAcord.Controls.Add(f);
            return paginaAcord;
        }

        private Control ConstruiesteProgres()
        {
            paginaProgres = new Panel { Dock = DockStyle.Fill };
            FlowLayoutPanel f = Coloana();

            lblPas = Para("Pregătesc verificarea…", W, bold: true);
            f.Controls.Add(lblPas);

            // A maximum of 5 makes each finished layer one step, so bara.Value = k + 1 fills the
            // bar at the fifth layer.
            bara = new ProgressBar { Width = W, Height = 10, Maximum = 5, Margin = new Padding(0, 10, 0, 12), Style = ProgressBarStyle.Continuous };
            f.Controls.Add(bara);

            TableLayoutPanel t = new TableLayoutPanel
            {
                ColumnCount = 3,
                RowCount = 5,
                Width = W,
                AutoSize = true,
                Margin = new Padding(0),
            };
            t.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22));
            t.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150));
            t.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            // Each row holds a colour stripe, the numbered layer name and a status label.
            // Verificator.Straturi is indexed 0–4 here, so it needs at least five names.
            for (int i = 0; i < 5; i++)
            {
                t.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
                t.Controls.Add(new Panel { BackColor = CuloriStrat[i], Width = 6, Height = 22, Margin = new Padding(0, 6, 0, 0) }, 0, i);

                t.Controls.Add(new Label
                {
                    Text = $"{i + 1}. {Verificator.Straturi[i]}",
                    AutoSize = true,
                    Font = new Font("Segoe UI Semibold", 10),
                    Margin = new Padding(0, 8, 0, 0),
                }, 1, i);
                stareStrat[i] = new Label { Text = "în așteptare", AutoSize = true, ForeColor = Gri, Margin = new Padding(0, 8, 0, 0) };
                t.Controls.Add(stareStrat[i], 2, i);
            }
            f.Controls.Add(t);

            // Empty and hidden until Gata writes the totals.
            lblRezumat = Para("", W, top: 14, bold: true);
            lblRezumat.Visible = false;
            f.Controls.Add(lblRezumat);

            FlowLayoutPanel butoane = new FlowLayoutPanel { AutoSize = true, Margin = new Padding(0, 14, 0, 0), WrapContents = false };
            btnRaport = Buton("Deschide raportul", Negru, Color.White, 180);
            btnRaport.Click += (s, e) => { if (caleRaport != null) Deschide(caleRaport); };
            btnOferta = Buton("Calculează oferta", Color.White, Text1, 180);
            btnOferta.Click += (s, e) => Deschide("https://oferta.firma-demo.example");
            btnInchide = Buton("Verifică din nou", Color.White, Text1, 160);
            // Going back to the consent page unticks the box, which disables Start again through
            // CheckedChanged, so each new run needs fresh consent.
            btnInchide.Click += (s, e) => { paginaProgres.Visible = false; paginaAcord.Visible = true; chkAcord.Checked = false; };
            // The three result buttons start hidden; Gata reveals them when a run ends.
            foreach (Button b in new[] { btnRaport, btnOferta, btnInchide })
            {
                b.Visible = false;
                b.Margin = new Padding(0, 0, 10, 0);
                butoane.Controls.Add(b);
            }
            f.Controls.Add(butoane);

            paginaProgres.Controls.Add(f);
            return paginaProgres;
        }

        // ===== verificarea ========================================================

        private void Porneste()
        {
            // Resets everything a previous run changed (panels, summary colour, buttons, progress
            // and row labels), so "Verifică din nou" followed by Start begins from a clean screen.
            paginaAcord.Visible = false;
            paginaProgres.Visible = true;
            lblRezumat.Visible = false;
            lblRezumat.ForeColor = Text1;
            foreach (Button b in new[] { btnRaport, btnOferta, btnInchide }) b.Visible = false;
            bara.Value = 0;
            for (int i = 0; i < 5; i++) { stareStrat[i].Text = "în așteptare"; stareStrat[i].ForeColor = Gri; }
            UseWaitCursor = true;

            // The checks run off the UI thread so the window keeps responding. Inside the thread,
            // control changes are not made directly but are posted through UI.
            Thread fir = new Thread(() =>
            {
                Verificator ver = new Verificator();
                for (int i = 0; i < 5; i++)
                {
                    // k copies i because the posted lambdas run later. With the shared loop
                    // variable they could see i already at 5 and index past the arrays.
                    int k = i;
                    UI(() =>
                    {
                        lblPas.Text = $"[{k + 1}/5] {TextPas[k]} Te rog așteaptă.";
                        stareStrat[k].Text = "se verifică…";
                        stareStrat[k].ForeColor = Turc;
                    });
                    // RuleazaStrat(k) checks one layer between the "se verifică…" update and the
                    // per-layer totals, so the rows turn over one by one.
                    ver.RuleazaStrat(k);
                    int rs, at, ok;
                    // Only the results whose Strat equals this layer's name are counted. The
                    // counts come back as risks, items to check and items that are fine.
                    Raport.Numara(ver.Rezultate.Where(r => r.Strat == Verificator.Straturi[k]), out rs, out at, out ok);
                    UI(() =>
                    {
                        stareStrat[k].Text = $"{ok} în regulă · {at} de verificat · {rs} riscuri";
                        // The worst state wins: any risk makes the row red, otherwise any item to
                        // check makes it yellow, otherwise it is green. For example, 3 fine, 1 to
                        // check and 0 risks shows yellow.
                        stareStrat[k].ForeColor = rs > 0 ? Rosu : (at > 0 ? Galben : Verde);
                        bara.Value = k + 1;
                    });
                }
                string cale = null, eroare = null;
                // If generating or saving the report fails, its message is kept instead of ending
                // the thread, so the totals still reach Gata.
                try { cale = Raport.Salveaza(Raport.Genereaza(ver.Rezultate, Versiune)); }
                catch (Exception ex) { eroare = ex.Message; }
                int nR, nA, nO;
                // The overall totals are counted across all results, not per layer.
                Raport.Numara(ver.Rezultate, out nR, out nA, out nO);
                UI(() => Gata(cale, eroare, nR, nA, nO));
            });
            // As a background thread it does not keep the process alive if the window is closed
            // mid-check. It runs in a single-threaded apartment.
            fir.IsBackground = true;
            fir.SetApartmentState(ApartmentState.STA);
            fir.Start();
        }

        /// <summary>
        /// Runs on the UI thread when a check ends. A non-null cale means the report was saved: the
        /// path is kept for the report button and the report opens at once. A null cale shows the
        /// error message in red and leaves the report button hidden.
        /// </summary>
        private void Gata(string cale, string eroare, int nR, int nA, int nO)
        {
            UseWaitCursor = false;
            caleRaport = cale;
            lblPas.Text = "Verificarea s-a terminat.";
            lblRezumat.Visible = true;
            if (cale != null)
            {
                lblRezumat.Text = $"Rezumat: {nR} riscuri, {nA} de verificat, {nO} în regulă.\n" +
                                  "Raportul complet (cu explicații și cele 15 întrebări) a fost salvat pe " +
                                  "calculatorul tău și se deschide în browser.";
                btnRaport.Visible = true;
                Deschide(cale);
            }
            else
            {
                lblRezumat.Text = $"Rezumat: {nR} riscuri, {nA} de verificat, {nO} în regulă.\n" +
                                  "Nu am putut salva raportul: " + eroare;
                lblRezumat.ForeColor = Rosu;
            }
            // The offer and repeat buttons appear in both cases, so a failed save still allows
            // another run.
            btnOferta.Visible = btnInchide.Visible = true;
        }

        // ===== pagina scanerului ==================================================

        private TextBox txtDomeniu;
        /// <summary>
        /// Controls of the domain page; caleRaportScan holds the path of the last saved domain
        /// report.
        /// </summary>
        private Button btnScan;
        private Button btnRaportScan;
        private Label lblScan;
        private Label lblNota;
        private FlowLayoutPanel listaScan;
        private string caleRaportScan;

        private TabPage PaginaScan()
        {
            TabPage t = Pagina("Email și domeniu");
            FlowLayoutPanel f = Coloana();

            f.Controls.Add(Para("Cât de ușor poate cineva să trimită emailuri în numele firmei tale?", W, bold: true));
            f.Controls.Add(Para("Scrie domeniul firmei sau o adresă de email. Verificăm doar informații publice: " +
                                "SPF, DKIM, DMARC, DNSSEC, HTTPS și antetele de securitate ale site-ului.",
                                W, top: 6, culoare: Gri, dim: 9.5F));

            // This local bara is the input row, not the progress bar field of the same name.
            FlowLayoutPanel bara = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0, 14, 0, 0) };
            txtDomeniu = new TextBox { Width = 380, Font = new Font("Segoe UI", 12), Margin = new Padding(0, 0, 10, 0) };
            SetCue(txtDomeniu, "firmata.ro sau nume@firmata.ro");
            btnScan = Buton("Verifică", Negru, Color.White, 150);
            btnScan.Height = 34;
            btnScan.Click += async (s, e) => await Scaneaza();
            // Pressing Enter in the text box starts the same scan as the button; SuppressKeyPress
            // stops the key from reaching the edit control.
            txtDomeniu.KeyDown += async (s, e) => { if (e.KeyCode == Keys.Return) { e.SuppressKeyPress = true; await Scaneaza(); } };
            bara.Controls.Add(txtDomeniu);
            bara.Controls.Add(btnScan);
            f.Controls.Add(bara);

            lblScan = Para("", W, top: 12, bold: true, dim: 11);
            f.Controls.Add(lblScan);

            // A fixed-height scrolling list, so a long list of checks does not push the buttons
            // below off the page.
            listaScan = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoScroll = true,
                Width = 620,
                Height = 250,
                Margin = new Padding(0, 6, 0, 0),
            };
            f.Controls.Add(listaScan);

            FlowLayoutPanel butoane = new FlowLayoutPanel { AutoSize = true, Margin = new Padding(0, 8, 0, 0), WrapContents = false };
            btnRaportScan = Buton("Raport complet, cu soluții", Negru, Color.White, 230);
            btnRaportScan.Visible = false;
            btnRaportScan.Click += (s, e) => { if (caleRaportScan != null) Deschide(caleRaportScan); };
            Button btnOf2 = Buton("Calculează oferta", Color.White, Text1, 180);
            btnOf2.Click += (s, e) => Deschide("https://oferta.firma-demo.example");
            foreach (Button b in new[] { btnRaportScan, btnOf2 }) { b.Margin = new Padding(0, 0, 10, 0); butoane.Controls.Add(b); }
            f.Controls.Add(butoane);

            lblNota = Para("Domeniile verificate nu sunt salvate nicăieri. Interogările DNS se fac prin " +
                           "DNS-over-HTTPS (Cloudflare, cu rezervă Google).", W, top: 8, culoare: Gri, dim: 8.5F);
            f.Controls.Add(lblNota);

            t.Controls.Add(f);
            return t;
        }

        private async System.Threading.Tasks.Task Scaneaza()
        {
            // Guards against a second scan while one is running. The button stays disabled for the
            // whole scan, and the Enter key path reaches this same check.
            if (!btnScan.Enabled) return;
            btnScan.Enabled = false;
            btnRaportScan.Visible = false;
            UseWaitCursor = true;
            listaScan.Controls.Clear();
            lblScan.ForeColor = Text1;
            lblScan.Text = "Verific domeniul… Te rog așteaptă (10–20 de secunde).";

            ScanResult r;
            // Scanner.Run runs on the thread pool, so the window stays responsive during the
            // await. Any exception becomes a ScanResult that carries only a retry message.
            try { r = await System.Threading.Tasks.Task.Run(() => Scanner.Run(txtDomeniu.Text)); }
            catch { r = new ScanResult { Error = "Nu am putut face verificarea acum. Mai încearcă o dată." }; }

            // The cursor and the button are restored before the result branch, so they come back
            // after both success and error.
            UseWaitCursor = false;
            btnScan.Enabled = true;

            if (!r.Ok)
            {
                lblScan.Text = r.Error;
                lblScan.ForeColor = Rosu;
                return;
            }

            lblScan.Text = $"{r.Domain}:  nota {r.Grade}  ({r.Score}/100)" +
                           (r.ReceivesMail ? "" : "  ·  domeniul nu primește email");
            // Grade colour thresholds: 75 or more is green, 60 to 74 is yellow, below 60 is red.
            // For example, a score of 68 shows yellow.
            lblScan.ForeColor = r.Score >= 75 ? Verde : (r.Score >= 60 ? Galben : Rosu);

            // Layout is suspended while rows are added, so the list lays out once at ResumeLayout
            // instead of after every row.
            listaScan.SuspendLayout();
            // The sort key puts bad first, then warn, then info, then everything else, including
            // ok. OrderBy is stable, so checks keep their original order within each group.
            foreach (ScanItem x in r.Checks.OrderBy(c => c.Status == "bad" ? 0 : c.Status == "warn" ? 1 :
                                                        (c.Status == "info" ? 2 : 3)))
            {
                FlowLayoutPanel rand = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0, 0, 0, 4) };
                Color col; string etichetaStare;
                // Any status other than ok, warn or bad, info included, is shown as grey Info.
                switch (x.Status)
                {
                    case "ok":   col = Verde; etichetaStare = "În regulă"; break;
                    case "warn": col = Galben; etichetaStare = "De îmbunătățit"; break;
                    case "bad":  col = Rosu; etichetaStare = "Risc"; break;
                    default:     col = Gri; etichetaStare = "Info"; break;
                }
                rand.Controls.Add(new Label
                {
                    Text = etichetaStare,
                    ForeColor = col,
                    Font = new Font("Segoe UI Semibold", 9),
                    Width = 110,
                    Margin = new Padding(0, 2, 6, 0),
                });
                rand.Controls.Add(new Label
                {
                    Text = x.Title,
                    AutoSize = true,
                    MaximumSize = new Size(470, 0),
                    Margin = new Padding(0, 1, 0, 0),
                });
                listaScan.Controls.Add(rand);
            }
            listaScan.ResumeLayout();

            // Saving the domain report is optional. If it fails, the list still shows and the
            // report button stays hidden, since it was hidden at the start of the scan.
            try
            {
                caleRaportScan = Raport.SalveazaCu(Raport.GenereazaScan(r, Versiune), "DradeLor-Scan-" + r.Domain);
                btnRaportScan.Visible = true;
            }
            catch { }
        }

        /// <summary>
        /// Static page; its offer button and links only open addresses through Deschide.
        /// </summary>
        private TabPage PaginaOferta()
        {
            TabPage t = Pagina("Ofertă și contact");
            FlowLayoutPanel f = Coloana();

            f.Controls.Add(Para("Securitate IT ca fundație, nu ca reacție.", W, bold: true, dim: 12));
            f.Controls.Add(Para("DradeLor iT protejează firme mici și familii pe cele 5 straturi: Rețea, Dispozitive, " +
                                "Utilizatori, Familie și Backup. Antivirusul acoperă doar unul dintre ele.", W, top: 8));
            f.Controls.Add(Para("Cât costă pentru tine?", W, top: 18, bold: true));
            f.Controls.Add(Para("Completezi ce ai pe cele 5 straturi și vezi prețul pe loc. Evaluarea de 1 oră este gratuită.",
                                W, top: 4, culoare: Gri));
            Button bOf = Buton("Calculează oferta", Negru, Color.White, 220);
            bOf.Margin = new Padding(0, 10, 0, 0);
            bOf.Click += (s, e) => Deschide("https://oferta.firma-demo.example");
            f.Controls.Add(bOf);

            f.Controls.Add(Para("Contact", W, top: 22, bold: true));
            LinkLabel lMail = Link("contact@firma-demo.example", "mailto:contact@firma-demo.example");
            lMail.Margin = new Padding(0, 6, 0, 0);
            f.Controls.Add(lMail);
            f.Controls.Add(Para("+40 700 000 000", W, top: 4));
            LinkLabel lSite = Link("firma-demo.example", "https://firma-demo.example");
            lSite.Margin = new Padding(0, 4, 0, 0);
            f.Controls.Add(lSite);
            LinkLabel lScan = Link("Scanerul online: scan.firma-demo.example", "https://scan.firma-demo.example");
            lScan.Margin = new Padding(0, 4, 0, 0);
            f.Controls.Add(lScan);
            f.Controls.Add(Para("Firma Demo S.R.L. · CUI 00000000 · Iași", W, top: 22, culoare: Gri, dim: 8.5F));
            LinkLabel lGdpr = Link("Politica de confidențialitate", "https://scan.firma-demo.example/confidentialitate.html");
            lGdpr.Margin = new Padding(0, 4, 0, 0);
            f.Controls.Add(lGdpr);
            f.Controls.Add(Para("DradeLor iT® Securitate " + Versiune, W, top: 4, culoare: Gri, dim: 8.5F));

            t.Controls.Add(f);
            return t;
        }

        // ===== helperi UI =========================================================

        private void UI(Action a)
        {
            // Posts a to the UI thread without waiting. The IsDisposed check and the catch drop
            // updates once the form is disposed or its handle is gone, so a closed window does not
            // make the worker thread fail.
            try { if (!IsDisposed) BeginInvoke(a); } catch { }
        }

        /// <summary>
        /// UseShellExecute lets the shell open a URL, a mailto address or a saved file path with
        /// its default handler. Any failure to start it is ignored.
        /// </summary>
        private static void Deschide(string tinta)
        {
            try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(tinta) { UseShellExecute = true }); }
            catch { }
        }

        /// <summary>
        /// Top-down scrolling column that fills its parent; every page puts its content in one.
        /// </summary>
        private static FlowLayoutPanel Coloana()
        {
            return new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoScroll = true,
            };
        }

        /// <summary>
        /// MaximumSize with height 0 caps only the width, so an AutoSize label wraps its text at w
        /// and grows downward. culoare defaults to Text1, and dim is the font size in points.
        /// </summary>
        private static Label Para(string text, int w, int top = 0, bool bold = false, Color? culoare = null, float dim = 10)
        {
            Label l = new Label
            {
                Text = text,
                AutoSize = true,
                MaximumSize = new Size(w, 0),
                Margin = new Padding(0, top, 0, 0),
            };
            l.Font = new Font(bold ? "Segoe UI Semibold" : "Segoe UI", dim);
            l.ForeColor = culoare ?? Text1;
            return l;
        }

        /// <summary>
        /// The link colours are set so links match the body text instead of the default blue;
        /// clicking opens url through Deschide.
        /// </summary>
        private static LinkLabel Link(string text, string url)
        {
            LinkLabel l = new LinkLabel { Text = text, AutoSize = true, LinkColor = Text1, ActiveLinkColor = Gri, VisitedLinkColor = Text1 };
            l.LinkClicked += (s, e) => Deschide(url);
            return l;
        }

        /// <summary>
        /// Raw user32 message call, used only by SetCue.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr h, int msg, IntPtr w, string l);

        private static void SetCue(TextBox t, string cue)
        {
            // 0x1501 sets the grey hint text on a Windows edit control; it needs a real window
            // handle, so it is sent once the handle exists. It is sent again whenever the handle
            // is recreated. Like the logo, the hint is cosmetic: where user32 is missing it is skipped.
            t.HandleCreated += (s, e) => { try { SendMessage(t.Handle, 0x1501, new IntPtr(1), cue); } catch { } };
        }

        /// <summary>
        /// Flat button whose border and disabled look are derived from its fill colour.
        /// </summary>
        private static Button Buton(string text, Color fundal, Color culoareText, int w)
        {
            Button b = new Button
            {
                Text = text,
                Width = w,
                Height = 40,
                FlatStyle = FlatStyle.Flat,
                BackColor = fundal,
                ForeColor = culoareText,
                Font = new Font("Segoe UI Semibold", 10),
                Cursor = Cursors.Hand,
                UseVisualStyleBackColor = false,
            };
            // A near-white fill (brightness above 0.9, such as white at 1.0) gets a grey border so
            // the button stays visible on the white page. Darker fills, such as black at 0, get a
            // border matching the fill.
            b.FlatAppearance.BorderColor = fundal.GetBrightness() > 0.9F ? Color.FromArgb(140, 149, 159) : fundal;
            // A disabled button turns light grey, and re-enabling it restores the original fill;
            // btnStart and btnScan change state this way.
            b.EnabledChanged += (s, e) => b.BackColor = b.Enabled ? fundal : Color.FromArgb(208, 215, 222);
            return b;
        }
    }
}
