/*
 * Calls KalkulatorModule.PodzielMandaty on hand-built committees and districts and checks the
 * seats it returns, indexed by committee and then by district. One test runs the four method keys
 * on the same votes; the other varies the ordinary, coalition and minority thresholds.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace KalkulatorWyborczy.Tests
{
    /// <summary>
    /// KalkulatorModule.PodzielMandaty wywołany tak, jak wywołuje go Program.Main.
    /// </summary>
    public class PodzielMandatyTesty
    {
        static Komitet NowyKomitet(string nazwa, Dictionary<int, decimal> glosy, bool koalicja = false, bool mniejszosc = false)
        {
            return new Komitet { Nazwa = nazwa, LiczbaGlosowPerOkreg = glosy, Koalicja = koalicja, MniejszoscNarodowa = mniejszosc };
        }

        [Fact]
        public void CzteryMetody()
        {
            var komitety = new[] { 5000M, 2600M, 1500M, 900M }.Select((g, i) => NowyKomitet("K" + i, new Dictionary<int, decimal> { { 1, g } })).ToList();
            var okregi = new List<Okreg> { new Okreg { Numer = 1, Nazwa = "Kraków", LiczbaMandatow = 7 } };

            // With divisors 1, 2, 3 the 7 largest quotients give 4-2-1-0; with divisors 1, 3, 5
            // they give 3-2-1-1, as do largest remainders on a 10000/7 quota (3.5, 1.82, 1.05,
            // 0.63).
            var oczekiwane = new Dictionary<string, int[]>
            {
                { "1", new[] { 4, 2, 1, 0 } },
                { "2", new[] { 3, 2, 1, 1 } },
                { "3", new[] { 4, 2, 1, 0 } },
                { "4", new[] { 3, 2, 1, 1 } }
            };
            foreach (var metoda in oczekiwane)
            {
                // Zero thresholds let every committee compete, so only the method key varies.
                var wynik = new KalkulatorModule().PodzielMandaty(komitety, okregi, metoda.Key, 0, 0, 0);
                Assert.Equal(metoda.Value, komitety.Select(k => wynik[k][okregi[0]]));
            }
        }

        [Fact]
        public void ProgiWyborcze()
        {
            var a = NowyKomitet("A", new Dictionary<int, decimal> { { 1, 10000 } });
            var b = NowyKomitet("B", new Dictionary<int, decimal> { { 1, 300 }, { 2, 100 } });
            var koalicja = NowyKomitet("K", new Dictionary<int, decimal> { { 2, 700 } }, koalicja: true);
            // M has both flags; its expected seats show the minority threshold deciding it.
            var mniejszosc = NowyKomitet("M", new Dictionary<int, decimal> { { 2, 200 } }, koalicja: true, mniejszosc: true);
            var komitety = new List<Komitet> { a, b, koalicja, mniejszosc };
            var okregi = new List<Okreg> { new Okreg { Numer = 1, LiczbaMandatow = 5 }, new Okreg { Numer = 2, LiczbaMandatow = 5 } };

            // B ma 3.54% (< 5%), K 6.19% (< 8% dla koalicji), M 1.77% (>= 1% dla mniejszości).
            var wynik = new KalkulatorModule().PodzielMandaty(komitety, okregi, "1", 0.05M, 0.08M, 0.01M);

            Assert.Equal(new[] { 5, 0 }, wynik[a].Values);
            Assert.Equal(new[] { 0, 0 }, wynik[b].Values);
            Assert.Equal(new[] { 0, 0 }, wynik[koalicja].Values);
            // District 1 then holds only A, and district 2 only M, so each takes all 5 seats.
            Assert.Equal(new[] { 0, 5 }, wynik[mniejszosc].Values);

            // Z progiem 5% dla mniejszości w okręgu 2 nikt nie przechodzi progu: jego mandaty zostają
            // nieprzydzielone.
            wynik = new KalkulatorModule().PodzielMandaty(komitety, okregi, "1", 0.05M, 0.08M, 0.05M);

            Assert.Equal(new[] { 5, 0 }, wynik[a].Values);
            Assert.All(komitety, k => Assert.Equal(0, wynik[k][okregi[1]]));

            // At 90% even A, with 10000 of 11300 votes (88.5%), falls short, and the result holds
            // no district entries rather than zeros.
            wynik = new KalkulatorModule().PodzielMandaty(komitety, okregi, "1", 0.9M, 0.9M, 0.9M);

            Assert.All(komitety, k => Assert.Empty(wynik[k]));
        }
    }
}
