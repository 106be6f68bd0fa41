/*
 * Reads this computer's security settings for five layers and turns each reading into a Rezultat
 * with a Stare and a Romanian detail text. A caller builds one Verificator, which records whether
 * the process runs as administrator, and then calls RuleazaStrat with a layer index. Verificari
 * maps that index to its named check methods, and each result is appended to Rezultate in call
 * order. The checks read the local machine registry through Valoare, the active network
 * interfaces, WMI queries, the output of netsh and the Shell.Application COM object, and they
 * write their verdict through Seteaza. Exceptions are caught per check, so one unreadable setting
 * does not stop the rest of its layer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Principal;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace ZenvoVan
{
    /// <summary>
    /// Runs the read-only checks of the five layers. Every check adds exactly one Rezultat; a check
    /// whose reading fails adds an ATENTIE result saying so, and RuleazaStrat never throws.
    /// </summary>
    public sealed class Verificator
    {
        /// <summary>
        /// The layer names, in the order of MainForm.TextPas and CuloriStrat; they are also the
        /// keys of Raport.CuloareStrat and Intrebari.
        /// </summary>
        public static readonly string[] Straturi = { "Rețea", "Dispozitive", "Utilizatori", "Familie", "Backup" };

        /// <summary>
        /// Three questions per layer about what cannot be read automatically; "Da" is always the
        /// safe answer, because the report counts Da as ok, Nu as risc and Nu știu as atentie.
        /// </summary>
        public static readonly Dictionary<string, string[]> Intrebari = new Dictionary<string, string[]>
        {
            { "Rețea", new[] {
                "Ai schimbat parola din fabrică a routerului?",
                "Musafirii folosesc o rețea Wi-Fi separată de a ta?",
                "Știi ce dispozitive sunt conectate acum la rețeaua ta?" } },
            { "Dispozitive", new[] {
                "Telefoanele și tabletele primesc actualizări la zi?",
                "Toate dispozitivele se blochează cu PIN sau parolă?",
                "Instalezi programe doar din surse oficiale?" } },
            { "Utilizatori", new[] {
                "Fiecare persoană are contul ei pe calculator?",
                "Folosești parole diferite pentru conturile importante?",
                "Ai activat verificarea în doi pași pentru email?" } },
            { "Familie", new[] {
                "Copiii folosesc un cont fără drepturi de administrator?",
                "Ai vorbit cu copiii despre mesajele și linkurile suspecte?",
                "Aplicațiile și jocurile copiilor au controlul parental pornit?" } },
            { "Backup", new[] {
                "Ai reușit vreodată să recuperezi un fișier din backup?",
                "Documentele importante au și o copie în afara casei sau a biroului?",
                "Backup-ul se face automat, fără să-ți amintești tu?" } },
        };

        /// <summary>
        /// Filtering DNS resolvers, only compared with this computer's DNS servers, never called.
        /// </summary>
        private static readonly Dictionary<string, string> FiltreFamilie = new Dictionary<string, string>
        {
            { "1.1.1.3", "Cloudflare for Families" }, { "1.0.0.3", "Cloudflare for Families" },
            { "208.67.222.123", "OpenDNS FamilyShield" }, { "208.67.220.123", "OpenDNS FamilyShield" },
            { "185.228.168.168", "CleanBrowsing Family" }, { "185.228.169.168", "CleanBrowsing Family" },
            { "94.140.14.15", "AdGuard Family" }, { "94.140.15.16", "AdGuard Family" },
        };
        /// <summary>
        /// Resolvers that block malicious sites but do not filter adult content. FiltrareContinut
        /// consults this table only when no address from FiltreFamilie matched, and a match here
        /// gives ATENTIE instead of OK.
        /// </summary>
        private static readonly Dictionary<string, string> FiltreMalware = new Dictionary<string, string>
        {
            { "9.9.9.9", "Quad9" }, { "149.112.112.112", "Quad9" },
            { "1.1.1.2", "Cloudflare (malware)" }, { "1.0.0.2", "Cloudflare (malware)" },
        };

        /// <summary>
        /// Set once when the object is built, so the consent page can read it without running any
        /// check.
        /// </summary>
        public bool EsteAdmin;
        /// <summary>
        /// Grows across calls: each RuleazaStrat appends and nothing in this class clears it, so
        /// running the five layers once yields 3 + 4 + 3 + 1 + 3 = 14 entries.
        /// </summary>
        public readonly List<Rezultat> Rezultate = new List<Rezultat>();

        public Verificator()
        {
            // Any failure to read the token leaves EsteAdmin false. The checks then take their
            // non-admin paths: DrepturiAdmin reports OK and PuncteRestaurare asks for admin
            // rights.
            try { EsteAdmin = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator); }
            catch { }
        }

        /// <summary>
        /// Returns the checks of one layer as (name, method) pairs. The name becomes
        /// Rezultat.Verificare, and the order here is the order in which results are appended.
        /// </summary>
        private (string nume, Action<Rezultat> citeste)[] Verificari(int strat)
        {
            switch (strat)
            {
                case 0: return new (string, Action<Rezultat>)[] { ("Firewall", Firewall), ("Router", Router), ("Wi-Fi", WiFi) };
                // The Dispozitive layer is the only one with four checks.
                case 1: return new (string, Action<Rezultat>)[] { ("Sistem de operare", SistemOperare),
                    ("Actualizări", Actualizari), ("Antivirus", Antivirus), ("Criptare", Criptare) };
                case 2: return new (string, Action<Rezultat>)[] { ("Drepturi de administrator", DrepturiAdmin),
                    ("UAC", Uac), ("Conturi locale", ConturiLocale) };
                // The Familie layer has a single check, which is why the five layers give 14
                // results rather than 15.
                case 3: return new (string, Action<Rezultat>)[] { ("Filtrare conținut", FiltrareContinut) };
                // The Backup layer is reached through default, so index 4 ends up here.
                default: return new (string, Action<Rezultat>)[] { ("Puncte de restaurare", PuncteRestaurare),
                    ("Copie automată a fișierelor", CopieAutomata), ("Copie offline", CopieOffline) };
            }
        }

        /// <summary>
        /// Runs layer i's checks and appends one result per check, tagged with Straturi[i].
        /// </summary>
        public void RuleazaStrat(int i)
        {
            // The pairs run in turn, and a check that throws does not skip the ones after it.
            foreach (var (nume, citeste) in Verificari(i))
            {
                // Strat and Verificare are set before the check runs, so a result whose check
                // throws is still labelled.
                Rezultat r = new Rezultat { Strat = Straturi[i], Verificare = nume };
                // Each check has its own method: a member that the runtime lacks fails when that
                // method is compiled, and the failure lands here instead of ending the layer.
                try { citeste(r); }
                catch (Exception ex)
                {
                    r.Stare = Stare.ATENTIE;
                    // The exception message is kept in the detail. For Valoare's
                    // KeyNotFoundException it names the HKLM key and value that were not found.
                    r.Detaliu = "Nu am putut citi această setare pe acest calculator (" + ex.Message + "). Verific-o manual.";
                }
                // This line is outside the try, so a check that threw still contributes its
                // ATENTIE entry.
                Rezultate.Add(r);
            }
        }

        /// <summary>
        /// Each check that completes writes its verdict through this helper. The failure path in
        /// RuleazaStrat sets the same two fields directly.
        /// </summary>
        private static void Seteaza(Rezultat r, Stare stare, string detaliu)
        {
            r.Stare = stare;
            r.Detaliu = detaliu;
        }

        /// <summary>
        /// Reads a HKEY_LOCAL_MACHINE value; a missing key or value throws, so the check reports
        /// that it could not read it.
        /// </summary>
        private static object Valoare(string cheie, string nume)
        {
            // OpenSubKey returns null for a missing key, and the null-conditional then yields a
            // null value, so a missing key and a missing value both reach the throw below.
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(cheie))
            {
                object v = k?.GetValue(nume);
                // Throwing instead of returning a default is what makes RuleazaStrat report the
                // setting as unread rather than guess a state from it.
                if (v == null) throw new KeyNotFoundException(@"lipsește HKLM\" + cheie + @"\" + nume);
                return v;
            }
        }

        /// <summary>
        /// Only adapters that are up and are not loopback are used. Router and FiltrareContinut
        /// take gateways and DNS servers from these, so a disconnected adapter's settings do not
        /// count.
        /// </summary>
        private static IEnumerable<IPInterfaceProperties> InterfeteActive()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetIPProperties());
        }

        /// <summary>
        /// Runs a WQL query in the given namespace and copies all results into a list, so the
        /// enumeration finishes before the searcher is disposed.
        /// </summary>
        private static List<ManagementObject> Wmi(string scope, string interogare)
        {
            using (ManagementObjectSearcher s = new ManagementObjectSearcher(scope, interogare))
                return s.Get().Cast<ManagementObject>().ToList();
        }

        // ===== Rețea ==============================================================

        private void Firewall(Rezultat r)
        {
            // Each tuple pairs a registry subkey with the Romanian network name shown to the user.
            var profile = new[] { ("DomainProfile", "domeniu"), ("StandardProfile", "privat"), ("PublicProfile", "public") };
            // A profile whose EnableFirewall value is 0 is listed as off, and any other number
            // counts as on. If one profile's value is missing, Valoare throws and the whole check
            // becomes ATENTIE rather than a partial answer.
            List<string> oprite = profile
                .Where(p => Convert.ToInt32(Valoare(@"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\" +
                                                    p.Item1, "EnableFirewall")) == 0)
                .Select(p => p.Item2).ToList();
            // Example: with only PublicProfile at 0, oprite is ["public"] and the RISC detail
            // names just that network.
            if (oprite.Count == 0)
                Seteaza(r, Stare.OK, "Firewall-ul Windows este pornit pentru toate rețelele (domeniu, privat, public).");
            else
                Seteaza(r, Stare.RISC, "Firewall-ul Windows este oprit pentru rețelele: " + string.Join(", ", oprite) +
                                       ". Pornește-l din Securitate Windows → Firewall.");
        }

        private void Router(Rezultat r)
        {
            IPAddress gw = InterfeteActive().SelectMany(p => p.GatewayAddresses).Select(g => g.Address)
                .FirstOrDefault(a => a != null && !a.Equals(IPAddress.Any) && !a.Equals(IPAddress.IPv6Any));
            // With no usable gateway the result is INFO rather than a verdict.
            if (gw == null)
            {
                Seteaza(r, Stare.INFO, "Nu am găsit un router (gateway) pe conexiunile active.");
                return;
            }
            // Masurat is cleared, as in CopieOffline, the other check whose verdict cannot be read
            // automatically. Once a gateway exists this check always ends in ATENTIE.
            r.Masurat = false;
            Seteaza(r, Stare.ATENTIE, "Routerul tău este la " + gw + ". Verifică manual că parola lui de administrare nu mai " +
                                      "este cea din fabrică și că firmware-ul este actualizat.");
        }

        private void WiFi(Rezultat r)
        {
            // netsh is started directly, with its output redirected and no window, so its text can
            // be parsed here.
            ProcessStartInfo psi = new ProcessStartInfo("netsh", "wlan show interfaces")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
            };
            string iesire;
            using (Process p = Process.Start(psi))
            {
                // The output is read to the end before WaitForExit, because waiting first could
                // block once netsh fills the pipe buffer.
                iesire = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
            }
            // Only a connected interface lists its SSID; its authentication line tells the security.
            string ssid = null, autentificare = null;
            // Each "key : value" line is split into a trimmed key and value. The lazy key group
            // stops before the padding in front of the colon, so "    SSID     : Acasa" gives key
            // SSID and value Acasa. Only the key excludes colons, so a value such as a BSSID may
            // contain them.
            foreach (Match m in Regex.Matches(iesire, @"^\s*(\S[^:\r\n]*?)\s*:\s*(.*?)\s*$", RegexOptions.Multiline))
            {
                string cheie = m.Groups[1].Value, val = m.Groups[2].Value;
                // The first SSID line is taken, and Authentication is accepted only after it, so
                // the security comes from the same interface block as the name. The key must equal
                // SSID exactly, so a BSSID line never counts.
                if (cheie == "SSID" && ssid == null) ssid = val;
                else if (ssid != null && autentificare == null && cheie == "Authentication") autentificare = val;
            }
            // The tests run in order. WPA2 or WPA3 anywhere in the text gives OK, then Open or WEP
            // gives RISC, and anything else gives ATENTIE, including plain "WPA-Personal" or a
            // missing Authentication line.
            if (string.IsNullOrEmpty(ssid))
                Seteaza(r, Stare.INFO, "Calculatorul nu este conectat acum la o rețea Wi-Fi.");
            else if (Regex.IsMatch(autentificare ?? "", "WPA2|WPA3", RegexOptions.IgnoreCase))
                Seteaza(r, Stare.OK, $"Rețeaua Wi-Fi „{ssid}” este protejată ({autentificare}).");
            else if (Regex.IsMatch(autentificare ?? "", "Open|WEP", RegexOptions.IgnoreCase))
                Seteaza(r, Stare.RISC, $"Rețeaua Wi-Fi „{ssid}” este deschisă sau folosește WEP ({autentificare}); oricine din " +
                                       "apropiere poate vedea traficul. Setează WPA2 sau WPA3 pe router.");
            else
                Seteaza(r, Stare.ATENTIE, $"Rețeaua Wi-Fi „{ssid}” folosește {autentificare ?? "o protecție necunoscută"}; " +
                                          "verifică pe router că este WPA2 sau WPA3.");
        }

        // ===== Dispozitive ========================================================

        private void SistemOperare(Rezultat r)
        {
            const string cheie = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            // ProductName and CurrentBuild go through Valoare, so either one missing throws.
            // DisplayVersion uses a default instead, so its absence only shortens the text.
            string nume = Convert.ToString(Valoare(cheie, "ProductName"));
            int build = Convert.ToInt32(Valoare(cheie, "CurrentBuild"));
            string versiune = Convert.ToString(Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + cheie, "DisplayVersion", ""));
            // An empty DisplayVersion leaves two spaces after the name, and Replace collapses
            // them: "Windows 10 Pro  (build 19045)" becomes "Windows 10 Pro (build 19045)".
            string sistem = $"{nume} {versiune} (build {build})".Replace("  ", " ");
            // Windows 11 starts at build 22000, though its ProductName may still say Windows 10.
            if (build >= 22000)
                Seteaza(r, Stare.OK, sistem + ": Windows 11, primește actualizări de securitate.");
            else
                Seteaza(r, Stare.RISC, sistem + ": Windows 10 sau mai vechi nu mai primește actualizări de securitate " +
                                       "din 14.10.2025. Treci la Windows 11.");
        }

        private void Actualizari(Rezultat r)
        {
            // Stays null until a parsable date is found, and each later date replaces it.
            DateTime? ultima = null;
            foreach (ManagementObject o in Wmi(@"root\cimv2", "SELECT InstalledOn FROM Win32_QuickFixEngineering"))
            {
                DateTime d;
                // InstalledOn is parsed with the en-US culture, so month/day/year text is read
                // month first whatever the user's locale is. Entries that do not parse are
                // skipped.
                if (DateTime.TryParse(Convert.ToString(o["InstalledOn"]), CultureInfo.GetCultureInfo("en-US"), DateTimeStyles.None, out d)
                    && (ultima == null || d > ultima))
                    ultima = d;
            }
            // If no date parsed, the result is RISC. Otherwise up to 45 days since the newest
            // update gives OK and more gives ATENTIE; for example, 44.5 days gives OK and 46 days
            // gives ATENTIE.
            if (ultima == null)
                Seteaza(r, Stare.RISC, "Nu am găsit nicio actualizare Windows instalată.");
            else if ((DateTime.Now - ultima.Value).TotalDays <= 45)
                Seteaza(r, Stare.OK, $"Ultima actualizare Windows a fost instalată pe {ultima:dd.MM.yyyy}.");
            else
                Seteaza(r, Stare.ATENTIE, $"Ultima actualizare Windows este din {ultima:dd.MM.yyyy}, de peste 45 de zile. " +
                                          "Rulează Windows Update.");
        }

        private void Antivirus(Rezultat r)
        {
            // productState: bit 0x1000 = activ, bit 0x10 = semnături învechite.
            var produse = Wmi(@"root\SecurityCenter2", "SELECT displayName, productState FROM AntiVirusProduct")
                .Select(o => (nume: Convert.ToString(o["displayName"]), stare: Convert.ToInt32(o["productState"])))
                .Where(p => (p.stare & 0x1000) != 0).ToList();
            // Only products with the active bit are kept above, and laZi further requires the
            // out-of-date bit to be clear. For example, 0x1000 is active and current, while 0x1010
            // is active but out of date.
            var laZi = produse.Where(p => (p.stare & 0x10) == 0).ToList();
            // One active, current product is enough for OK, even if another one is out of date. If
            // products are active but none is current, the result is ATENTIE; if none is active,
            // it is RISC.
            if (laZi.Count > 0)
                Seteaza(r, Stare.OK, "Antivirus activ și actualizat: " + string.Join(", ", laZi.Select(p => p.nume)) + ".");
            else if (produse.Count > 0)
                Seteaza(r, Stare.ATENTIE, "Antivirusul " + string.Join(", ", produse.Select(p => p.nume)) +
                                          " este pornit, dar nu are semnăturile la zi.");
            else
                Seteaza(r, Stare.RISC, "Nu am găsit niciun antivirus pornit.");
        }

        private void Criptare(Rezultat r)
        {
            // Shell.Application reads the BitLocker state of the system drive without admin rights;
            // it is a COM object, which is why the worker thread is STA.
            string disc = Path.GetPathRoot(Environment.SystemDirectory);
            // The second argument makes GetTypeFromProgID throw when the ProgID is not registered,
            // so the check becomes ATENTIE instead of failing later on a null type.
            object shell = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application", true));
            // These are late-bound reflection calls on the COM object: NameSpace opens the drive
            // root, Self gives its item, and ExtendedProperty reads the named property.
            object dosar = shell.GetType().InvokeMember("NameSpace", BindingFlags.InvokeMethod, null, shell, new object[] { disc });
            object element = dosar.GetType().InvokeMember("Self", BindingFlags.GetProperty, null, dosar, null);
            object v = element.GetType().InvokeMember("ExtendedProperty", BindingFlags.InvokeMethod, null, element,
                                                     new object[] { "System.Volume.BitLockerProtection" });
            // A null property value is treated as 0. Only 1 gives OK and 2 gives RISC; every other
            // number, 0 included, is reported as ATENTIE with the number shown.
            int stare = v == null ? 0 : Convert.ToInt32(v);
            if (stare == 1)
                Seteaza(r, Stare.OK, $"Discul de sistem ({disc}) este criptat cu BitLocker.");
            else if (stare == 2)
                Seteaza(r, Stare.RISC, $"Discul de sistem ({disc}) nu este criptat. Dacă laptopul este pierdut sau furat, " +
                                       "datele pot fi citite. Pornește BitLocker sau criptarea dispozitivului.");
            else
                Seteaza(r, Stare.ATENTIE, $"BitLocker pe discul de sistem ({disc}) nu este nici pornit, nici oprit (stare {stare}); " +
                                          "verifică în Panou de control → Criptare unitate BitLocker.");
        }

        // ===== Utilizatori ========================================================

        private void DrepturiAdmin(Rezultat r)
        {
            // Depends only on EsteAdmin, so setting that field before RuleazaStrat(2) decides this
            // result.
            if (EsteAdmin)
                Seteaza(r, Stare.ATENTIE, "Programul rulează cu drepturi de administrator. Pentru lucrul de zi cu zi folosește " +
                                          "un cont obișnuit; un virus pornit din el ar avea acces la tot calculatorul.");
            else
                Seteaza(r, Stare.OK, "Lucrezi cu un cont fără drepturi de administrator.");
        }

        private void Uac(Rezultat r)
        {
            const string cheie = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";
            // EnableLUA is read first, and ConsentPromptBehaviorAdmin is read only when EnableLUA
            // is non-zero. A missing second value therefore matters only when UAC is on. A 0 in
            // the first value gives RISC, and a 0 in the second gives ATENTIE.
            if (Convert.ToInt32(Valoare(cheie, "EnableLUA")) == 0)
                Seteaza(r, Stare.RISC, "Controlul contului utilizator (UAC) este oprit: orice program primește drepturi depline fără să întrebe.");
            else if (Convert.ToInt32(Valoare(cheie, "ConsentPromptBehaviorAdmin")) == 0)
                Seteaza(r, Stare.ATENTIE, "UAC este pornit, dar nu mai cere confirmare administratorilor. Readu-l la nivelul implicit.");
            else
                Seteaza(r, Stare.OK, "Controlul contului utilizator (UAC) este pornit și cere confirmare.");
        }

        private void ConturiLocale(Rezultat r)
        {
            // Disabled local accounts are dropped first, so a disabled account never appears in
            // the weak list or in the OK total.
            var active = Wmi(@"root\cimv2", "SELECT Name, SID, Disabled, PasswordRequired FROM Win32_UserAccount WHERE LocalAccount = True")
                .Where(o => !Convert.ToBoolean(o["Disabled"])).ToList();
            // An active account counts as weak if its SID ends in -501, which the message calls
            // the Guest account, or if it does not require a password.
            List<string> slabe = active
                .Where(o => Convert.ToString(o["SID"]).EndsWith("-501") || !Convert.ToBoolean(o["PasswordRequired"]))
                .Select(o => Convert.ToString(o["Name"])).ToList();
            // Example: two active accounts that require passwords, neither with a -501 SID, give
            // OK with "2 conturi locale active".
            if (slabe.Count > 0)
                Seteaza(r, Stare.RISC, "Conturi active fără parolă obligatorie sau contul Guest pornit: " + string.Join(", ", slabe) +
                                       ". Dezactivează-le sau pune-le parolă.");
            else
                Seteaza(r, Stare.OK, $"{active.Count} conturi locale active, toate cu parolă obligatorie.");
        }

        // ===== Familie ============================================================

        private void FiltrareContinut(Rezultat r)
        {
            // Collects the DNS servers of all active interfaces as strings, without duplicates.
            // Matching against the tables is by exact text.
            List<string> dns = InterfeteActive().SelectMany(p => p.DnsAddresses).Select(a => a.ToString()).Distinct().ToList();
            string familie = dns.Where(FiltreFamilie.ContainsKey).Select(a => FiltreFamilie[a]).FirstOrDefault();
            string malware = dns.Where(FiltreMalware.ContainsKey).Select(a => FiltreMalware[a]).FirstOrDefault();
            // A family resolver anywhere in the list wins over a malware-only one, even if the
            // malware resolver comes first. The RISC text lists the servers found, or
            // "necunoscute" when there are none.
            if (familie != null)
                Seteaza(r, Stare.OK, "Conținutul periculos și pentru adulți este filtrat prin DNS: " + familie + ".");
            else if (malware != null)
                Seteaza(r, Stare.ATENTIE, "DNS-ul " + malware + " blochează site-urile periculoase, dar nu filtrează conținutul " +
                                          "pentru adulți. Pentru copii alege un DNS de familie.");
            else
                Seteaza(r, Stare.RISC, "Nu există filtrare de conținut prin DNS (servere DNS: " +
                                       (dns.Count > 0 ? string.Join(", ", dns) : "necunoscute") + "). Setează pe router un DNS " +
                                       "de familie, de exemplu Cloudflare for Families (1.1.1.3).");
        }

        // ===== Backup =============================================================

        private void PuncteRestaurare(Rezultat r)
        {
            // Without admin rights the WMI class is not queried at all. The result gets ADMIN,
            // which Raport.Numara counts together with ATENTIE.
            if (!EsteAdmin)
            {
                Seteaza(r, Stare.ADMIN, "Punctele de restaurare se pot citi doar cu drepturi de administrator. Pornește programul " +
                                        "cu „Executare ca administrator” ca să le verifici.");
                return;
            }
            // Each CreationTime is a WMI datetime string converted by ManagementDateTimeConverter.
            // The values are cast to DateTime? so that Max returns null for an empty sequence
            // instead of throwing.
            DateTime? ultimul = Wmi(@"root\default", "SELECT CreationTime FROM SystemRestore")
                .Select(o => (DateTime?)ManagementDateTimeConverter.ToDateTime(Convert.ToString(o["CreationTime"])))
                .Max();
            // No restore point gives RISC, one within 30 days gives OK, and an older one gives
            // ATENTIE.
            if (ultimul == null)
                Seteaza(r, Stare.RISC, "Nu există niciun punct de restaurare. Pornește Protecția sistemului pentru discul C:.");
            else if ((DateTime.Now - ultimul.Value).TotalDays <= 30)
                Seteaza(r, Stare.OK, $"Ultimul punct de restaurare este din {ultimul:dd.MM.yyyy}.");
            else
                Seteaza(r, Stare.ATENTIE, $"Ultimul punct de restaurare este din {ultimul:dd.MM.yyyy}, de peste 30 de zile.");
        }

        private void CopieAutomata(Rezultat r)
        {
            // Checks OneDrive and then OneDriveCommercial. A variable counts only if it is set and
            // names an existing folder, and the first such folder is shown.
            string oneDrive = new[] { "OneDrive", "OneDriveCommercial" }.Select(Environment.GetEnvironmentVariable)
                .FirstOrDefault(d => !string.IsNullOrEmpty(d) && Directory.Exists(d));
            // File History counts as configured if its Configuration folder exists under the
            // user's local application data; the folder's contents are not read.
            bool istoric = Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Microsoft", "Windows", "FileHistory", "Configuration"));
            // Either source alone gives OK, and OneDrive takes precedence in the message.
            if (oneDrive != null)
                Seteaza(r, Stare.OK, "Fișierele sunt copiate automat în OneDrive (" + oneDrive + ").");
            else if (istoric)
                Seteaza(r, Stare.OK, "Istoricul fișierelor (File History) este configurat.");
            else
                Seteaza(r, Stare.RISC, "Nu am găsit nicio copie automată a fișierelor (OneDrive sau Istoricul fișierelor). " +
                                       "Un disc stricat sau un virus de tip ransomware ar șterge totul.");
        }

        private void CopieOffline(Rezultat r)
        {
            // Nothing is read here, so this check cannot throw: it always yields ATENTIE and marks
            // the result as not measured.
            r.Masurat = false;
            Seteaza(r, Stare.ATENTIE, "Nu se poate măsura automat. Verifică dacă ai o copie pe un disc extern, ținut " +
                                      "deconectat de calculator; ea rămâne neatinsă de un virus de tip ransomware.");
        }
    }
}
