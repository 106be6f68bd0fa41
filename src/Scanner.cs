/*
 * Plain data holders for a domain scan. ScanResult carries the overall outcome, the score and
 * grade, the MX host list and the list of ScanItem checks. The report groups those checks by Group
 * and colours them by Status.
 */
using System;
using System.Collections.Generic;

namespace ZenvoVan
{
    public sealed class ScanItem
    {
        public string Id;
        public string Group;
        public string Status;   // ok | warn | bad | info
        public string Title;
        public string Detail;
        public string Fix;
        public string Raw;
        /// <summary>
        /// Score and Max are printed as "Score/Max" in the autotest listing.
        /// </summary>
        public int Score;
        public int Max;
    }

    public sealed class ScanResult
    {
        /// <summary>
        /// When false, the caller skips the scan HTML and reports Error instead.
        /// </summary>
        public bool Ok;
        public string Error;
        public string Domain;
        /// <summary>
        /// The report compares this against 75 and 60 and prints it out of 100.
        /// </summary>
        public int Score;
        public string Grade;
        public bool ReceivesMail;
        /// <summary>
        /// Both lists start empty, so the report can call Take and Where without null checks.
        /// </summary>
        public List<string> Mx = new List<string>();
        public List<ScanItem> Checks = new List<ScanItem>();
        /// <summary>
        /// Set when the object is created, not when the scan ends.
        /// </summary>
        public DateTime When = DateTime.Now;
    }
}
