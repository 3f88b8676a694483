/*
 * Drives the built program through its console menu with scripted keystrokes and file-dialog
 * answers, then checks the printed summaries and the xlsx files it reads or writes. Each test
 * passes one input string to Aplikacja.Uruchom, which waits for the process to exit, so every
 * script has to lead to the end of the program; most close with Koniec. Paths after the input
 * answer the Open and Save As dialogs in the order they appear.
 */
using OfficeOpenXml;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace KalkulatorWyborczy.Tests
{
    /// <summary>
    /// Każde zadanie z menu, uruchomione tak jak przez użytkownika. Testy z oknami plików są w
    /// jednej kolekcji, żeby nie działały równocześnie.
    /// </summary>
    [Collection("Dialogi")]
    public class MenuTesty
    {
        // Po wyniku: bez zapisu, bez ponownych obliczeń, bez nowych danych, Enter na końcu.
        const string Koniec = "\n\n\n\n";

        [Fact]
        public void ReczneWprowadzenie()
        {
            // The x is met with the error asserted below, and the script then goes on with two
            // committees in Kraków, 5 seats, 6000 and 4000 votes. With divisors 1, 2, 3 the five
            // largest quotients are 6000, 4000, 3000, 2000, 2000, hence Alfa 3 and Beta 2.
            string wyjscie = Aplikacja.Uruchom("1\nx\n2\nAlfa\nT\n\nBeta\n\n\n1\nKraków\n5\n6000\n4000\n5\n10\n1\n" + Koniec);

            Assert.Contains("Wystąpił błąd podczas określania liczby komitetów.", wyjscie);
            Assert.Contains("Alfa: 60.0% (3 mandaty)", wyjscie);
            Assert.Contains("Beta: 40.0% (2 mandaty)", wyjscie);
        }

        [Fact]
        public void BledneDaneWracajaDoWyboruZrodla()
        {
            // Four attempts in one run: 0 seats, an empty vote answer, 0 votes, then a valid 100
            // votes. Each failed attempt must return to the data-source prompt, or the following
            // script lines would be read as answers to the wrong questions.
            string wyjscie = Aplikacja.Uruchom(
                "1\n1\nAlfa\n\n\n1\nKraków\n0\n100\n" +
                "1\n1\nAlfa\n\n\n1\nKraków\n3\n\n" +
                "1\n1\nAlfa\n\n\n1\nKraków\n3\n0\n" +
                "1\n1\nAlfa\n\n\n1\nKraków\n3\n100\n\n1\n" + Koniec);

            Assert.Contains("Nie może istnieć okręg, którego liczba mandatów jest równa 0.", wyjscie);
            Assert.Contains("Nie może istnieć okręg, w którym nie wystartował żaden komitet.", wyjscie);
            Assert.Contains("Nie może istnieć okręg, w którym suma głosów wynosi 0.", wyjscie);
            // Exactly four prompts, one per attempt; a missing return after an error would change
            // this count.
            Assert.Equal(4, wyjscie.Split('\n').Count(l => l == "Wybierz sposób pobrania danych do obliczeń"));
            Assert.Contains("Alfa: 100% (3 mandaty)", wyjscie);
        }

        [Fact]
        public void PonowneObliczeniaINoweDane()
        {
            // The four committees and 7 seats of PodzielMandatyTesty.CzteryMetody, then a
            // recalculation, then new data: E alone in Tarnów with 2 seats.
            string wyjscie = Aplikacja.Uruchom(
                "1\n4\nA\n\n\nB\n\n\nC\n\n\nD\n\n\n1\nKraków\n7\n5000\n2600\n1500\n900\n\n1\n\nT\n\n4\n\n\nT\n" +
                "1\n1\nE\n\n\n1\nTarnów\n2\n100\n\n1\n" + Koniec);

            // Skip(1) drops the text before the first heading, leaving one piece per computed
            // result.
            string[] podsumowania = wyjscie.Split(new[] { "Wyniki sumaryczne" }, StringSplitOptions.None).Skip(1).ToArray();
            Assert.Equal(3, podsumowania.Length);
            // A has 5000 of 10000 votes, hence 50.0%, and D's 900 give 9.00%. The first run splits
            // 4-2-1-0 and the recalculation 3-2-1-1, the two splits CzteryMetody expects from its
            // methods.
            Assert.Contains("A: 50.0% (4 mandaty)", podsumowania[0]);
            Assert.Contains("D: 9.00% (0 mandaty)", podsumowania[0]);
            Assert.Contains("A: 50.0% (3 mandaty)", podsumowania[1]);
            Assert.Contains("D: 9.00% (1 mandaty)", podsumowania[1]);
            Assert.Contains("E: 100% (2 mandaty)", podsumowania[2]);
        }

        [Fact]
        public void SzablonDanych()
        {
            string szablon = Path.Combine(Aplikacja.NowyKatalog(), "szablon.xlsx");

            // The same path answers both dialogs, so the second one opens the template just
            // written; with only header rows the summary shows 0 seats.
            string wyjscie = Aplikacja.Uruchom("2\nT\n\n\n1\n" + Koniec, szablon, szablon);

            Assert.Contains("Wyniki sumaryczne (0 mandaty):", wyjscie);
            using (var paczka = new ExcelPackage(new FileInfo(szablon)))
            {
                var arkusze = paczka.Workbook.Worksheets;
                Assert.Equal(new[] { "Okręgi", "Komitety", "Wyniki" }, arkusze.Select(a => a.Name));
                Assert.Equal(new[] { "Numer okręgu", "Nazwa okręgu", "Liczba mandatów" }, arkusze["Okręgi"].Cells["A1:C1"].Select(c => c.Text));
                Assert.Equal(new[] { "Numer komitetu", "Nazwa komitetu", "Koalicja (TAK)", "Mniejszość narodowa (TAK)" }, arkusze["Komitety"].Cells["A1:D1"].Select(c => c.Text));
                // A dimension ending at row 1 means each sheet holds nothing but its header row.
                Assert.All(arkusze, a => Assert.Equal(1, a.Dimension.End.Row));
            }
        }

        [Fact]
        public void WczytanieZPlikuXLSX()
        {
            string plik = Path.Combine(Aplikacja.NowyKatalog(), "dane.xlsx");
            using (var paczka = new ExcelPackage())
            {
                var okregi = paczka.Workbook.Worksheets.Add("Okręgi");
                okregi.Cells["A2"].LoadFromArrays(new[] { new object[] { 1, "Kraków", 5 }, new object[] { 2, "Tarnów", 4 } });
                var komitety = paczka.Workbook.Worksheets.Add("Komitety");
                // Column C is the coalition flag and D the minority flag, as in the template
                // headers; Gamma's null leaves C empty.
                komitety.Cells["A2"].LoadFromArrays(new[] { new object[] { 1, "Alfa" }, new object[] { 2, "Beta", "TAK" }, new object[] { 3, "Gamma", null, "TAK" } });
                var wyniki = paczka.Workbook.Worksheets.Add("Wyniki");
                // Rows 2 and 3 hold the votes of districts 1 and 2, columns B to D those of
                // committees 1 to 3.
                wyniki.Cells["B2"].LoadFromArrays(new[] { new object[] { 5000, 3000, 1000 }, new object[] { 2000, 2500, 800 } });
                paczka.SaveAs(new FileInfo(plik));
            }

            string wyjscie = Aplikacja.Uruchom("2\n\n\n5\n8\n\n1\n" + Koniec, plik);

            // Totals are 7000, 5500 and 1800 of 14300 votes. Kraków's 5 seats go to quotients
            // 5000, 3000, 2500, 1666, 1500 (Alfa 3, Beta 2) and Tarnów's 4 to 2500, 2000, 1250,
            // 1000 (Beta 2, Alfa 2), so Gamma never has a quotient high enough despite its 12.59%.
            Assert.Contains("Alfa: 48.95% (5 mandaty)", wyjscie);
            Assert.Contains("Beta: 38.46% (4 mandaty)", wyjscie);
            Assert.Contains("Gamma: 12.59% (0 mandaty)", wyjscie);
        }

        [Fact]
        public void WczytanieZPlikowJSON()
        {
            string katalog = Aplikacja.NowyKatalog();
            string okregi = Path.Combine(katalog, "okregi.json");
            string komitety = Path.Combine(katalog, "komitety.json");
            File.WriteAllText(okregi, "[{\"Numer\":1,\"Nazwa\":\"Kraków\",\"LiczbaMandatow\":5},{\"Numer\":2,\"Nazwa\":\"Tarnów\",\"LiczbaMandatow\":4}]");
            // The same votes as the xlsx test, keyed by district number, so the same percentages
            // and seats are expected.
            File.WriteAllText(komitety, "[{\"Nazwa\":\"Alfa\",\"LiczbaGlosowPerOkreg\":{\"1\":5000,\"2\":2000}}," +
                "{\"Nazwa\":\"Beta\",\"Koalicja\":true,\"LiczbaGlosowPerOkreg\":{\"1\":3000,\"2\":2500}}," +
                "{\"Nazwa\":\"Gamma\",\"MniejszoscNarodowa\":true,\"LiczbaGlosowPerOkreg\":{\"1\":1000,\"2\":800}}]");

            string nieznanyOkreg = Path.Combine(katalog, "nieznany.json");
            File.WriteAllText(nieznanyOkreg, "[{\"Nazwa\":\"Alfa\",\"LiczbaGlosowPerOkreg\":{\"3\":100}}]");

            // Dialog answers in order: districts, then the file voting in district 3 (rejected,
            // back to the source menu), then districts again and the real committees.
            string wyjscie = Aplikacja.Uruchom("3\n\n\n3\n\n\n5\n8\n\n1\n" + Koniec, okregi, nieznanyOkreg, okregi, komitety);

            Assert.Contains("Nie można przypisywać głosów do nieistniejącego okręgu.", wyjscie);
            Assert.Contains("Alfa: 48.95% (5 mandaty)", wyjscie);
            Assert.Contains("Beta: 38.46% (4 mandaty)", wyjscie);
            Assert.Contains("Gamma: 12.59% (0 mandaty)", wyjscie);
        }

        [Fact]
        public void ZapisWynikow()
        {
            string plik = Path.Combine(Aplikacja.NowyKatalog(), "wyniki.xlsx");

            // Po ponownych obliczeniach zapis w miejsce, do którego nie można pisać, kończy program
            // komunikatem błędu.
            string wyjscie = Aplikacja.Uruchom("1\n2\nAlfa\n\n\nBeta\n\n\n2\nKraków\n5\n6000\n4000\nTarnów\n4\n2000\n2500\n\n1\nT\nT\n\n1\nT\n", plik, "/proc/wyniki.xlsx");
            Assert.Contains("Error saving file /proc/wyniki.xlsx", wyjscie);

            using (var paczka = new ExcelPackage(new FileInfo(plik)))
            {
                var mandaty = paczka.Workbook.Worksheets["Podział mandatów"];
                // Row 4 is the totals row: SUMA in B, then 9 seats, Alfa 5 (3 in Kraków, 2 in
                // Tarnów) and Beta 4 (2 and 2).
                Assert.Equal("SUMA", mandaty.Cells[4, 2].Text);
                Assert.Equal(new[] { "9", "5", "4" }, mandaty.Cells["C4:E4"].Select(c => c.Text));
                var procenty = paczka.Workbook.Worksheets["Wyniki głosowania (%)"];
                // Tarnów's 2000 and 2500 of 4500 votes give 44.44 and 55.56.
                Assert.Equal(new[] { "Tarnów", "44.44", "55.56" }, procenty.Cells["B3:D3"].Select(c => c.Text));
            }
        }
    }
}
