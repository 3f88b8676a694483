/*
 * Holds one election committee: its name, votes keyed by district number, and coalition and
 * national-minority flags.
 */
using System.Collections.Generic;

namespace KalkulatorWyborczy
{
    public class Komitet
    {
        public string Nazwa { get; set; } = string.Empty;
        public Dictionary<int,decimal> LiczbaGlosowPerOkreg { get; set; } = new Dictionary<int, decimal>();
        public bool Koalicja { get; set; } 
        public bool MniejszoscNarodowa { get; set; }
    }
}
