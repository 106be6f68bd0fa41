using System.Management;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Web.Script.Serialization;
using Microsoft.Win32;

namespace ZenvoVan {
    /// <summary>
    /// The state of one check; Raport.Insigna shows any value but the first four as Info.
    /// </summary>
    public enum Stare { OK, ATENTIE, RISC, ADMIN, INFO }

    /// <summary>
    /// One diagnostic check result; Masurat defaults to true, so only unmeasured results set it.
    /// </summary>
    public sealed class Rezultat {
        public string Strat;
        public string Verificare;
        public Stare Stare;
        public string Detaliu;
        public bool Masurat = true;
    }
}
