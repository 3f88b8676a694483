/*
 * Runs a console seat-allocation calculator in which committees (Komitet) and their votes per
 * district (Okreg) are loaded by KalkulatorModule, checked, and then allocated seats under a
 * threshold and method chosen by the user. The outer loop picks a data source and validates the
 * loaded lists, and an inner do-while repeats the allocation on the same data with new parameters.
 * PodzielMandaty returns a committee-to-district-to-seats map, which drives both the per-district
 * and summary printouts and the optional .xlsx export. Any input error goes back to the relevant
 * prompt, and only uncaught errors end the program.
 */
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace KalkulatorWyborczy
{
    public class Program
    {
        /// <summary>
        /// Any exception that escapes the loops reaches the outer catch, which prints the message
        /// and returns. On that path the finally block waits for Enter again, so two Enter presses
        /// are read before the window closes.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                Console.Title = "Kalkulator wyborczy";
                // Komitety needs no initializer because every switch branch either assigns it or
                // continues the loop.
                List<Komitet> Komitety;
                // Okregi must be definitely assigned before it can be passed by ref, so it starts
                // as null and is filled by whichever loader runs.
                List<Okreg> Okregi = null;
                KalkulatorModule klk = new KalkulatorModule();
                Console.WriteLine("==========KALKULATOR WYBORCZY BY JAN NOWAK==========");
                Console.WriteLine("");
                while (true)
                {
                    Console.WriteLine("Wybierz sposób pobrania danych do obliczeń");
                    Console.WriteLine("1 - ręczne wprowadzenie do aplikacji");
                    Console.WriteLine("2 - z pliku .xlsx");
                    Console.WriteLine("3 - z plików .json");
                    String wybranySposobPobraniaDanych = Console.ReadLine();
                    // Loader failures and the checks below share one catch, so any bad input
                    // source leads back to the data-source menu.
                    try
                    {
                        switch (wybranySposobPobraniaDanych)
                        {
                            case "1":
                                Komitety = klk.WprowadzKomitetyIOkregiRecznie(ref Okregi);
                                break;
                            case "2":
                                // The template is generated before the file is read, so the user
                                // can fill it in first.
                                Console.WriteLine("Czy wygenerować szablon danych do uzupełnienia? (T - TAK)");
                                if (Console.ReadLine().ToUpper() == "T")
                                {
                                    klk.GenerujSzablonDanychXLSX();
                                }
                                Komitety = klk.PobierzKomitetyIOkregiZPlikuXLSX(ref Okregi);
                                break;
                            case "3":
                                Komitety = klk.PobierzKomitetyIOkregiZPlikuJSON(ref Okregi);
                                break;
                            default:
                                Console.WriteLine("Wskazano nieprawidłową metodę pobrania danych. Spróbuj ponownie.");
                                Console.WriteLine("");
                                // This continue applies to the enclosing while loop, not the
                                // switch, so the menu is shown again.
                                continue;
                        }
                        // The checks below mean the later code can assume that each district has
                        // seats, that each district appears in some committee's vote map, and that
                        // each vote key names a real district.
                        if (Okregi.Any(x => x.LiczbaMandatow == 0))
                        {
                            throw new Exception("Nie może istnieć okręg, którego liczba mandatów jest równa 0.");
                        }
                        if (!Komitety.All(x => x.LiczbaGlosowPerOkreg.All(y => Okregi.Any(z => z.Numer == y.Key))))
                        {
                            throw new Exception("Nie można przypisywać głosów do nieistniejącego okręgu.");
                        }
                        if (!Okregi.All(x => Komitety.Any(y => y.LiczbaGlosowPerOkreg.Any(z => z.Key == x.Numer))))
                        {
                            throw new Exception("Nie może istnieć okręg, w którym nie wystartował żaden komitet.");
                        }
                        // Sums every committee's votes for each district. A zero sum is rejected
                        // because that total is the divisor in the per-district percentages
                        // printed later.
                        if (Okregi.Any(x => Komitety.SelectMany(y => y.LiczbaGlosowPerOkreg).Where(y => y.Key == x.Numer).Select(z => z.Value).Sum() == 0M))
                        {
                            throw new Exception("Nie może istnieć okręg, w którym suma głosów wynosi 0.");
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Wystąpił błąd pobierania danych do obliczeń. " + ex.Message + " Spróbuj ponownie.");
                        continue;
                    }
                    // Sorts committees by their total votes across all districts, from most to
                    // fewest. This list order is the order in the summary printout and the order
                    // passed to PodzielMandaty.
                    Komitety = Komitety.OrderByDescending(x => x.LiczbaGlosowPerOkreg.Values.Sum()).ToList();
                    do
                    {
                        Console.WriteLine("Podaj próg wyborczy (w procentach):");
                        decimal ProgWyborczy;
                        while (true)
                        {
                            try
                            {
                                string p = Console.ReadLine();
                                // An empty line, or null at end of input, means no threshold.
                                // Otherwise the percent is parsed with the current culture's
                                // number format and scaled to a fraction, so "5" becomes 0.05. A
                                // parse error lands in the catch below and the prompt repeats.
                                ProgWyborczy = String.IsNullOrEmpty(p) ? 0 : Decimal.Parse(p) / 100M;
                                // Checks the fraction rather than the typed percent, so the
                                // allowed typed range is 0 to 100.
                                if (ProgWyborczy < 0 || ProgWyborczy > 1)
                                {
                                    throw new Exception("Wartość ta musi zawierać się w przedziale 0-100");
                                }
                                break;
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Wystąpił błąd podczas określania progu wyborczego. " + ex.Message + " Spróbuj ponownie.");
                            }
                        }
                        // Stays 0 when no committee is flagged as a coalition, because the prompt
                        // is then skipped.
                        decimal ProgWyborczyDlaKoalicji = 0;
                        if (Komitety.Any(x => x.Koalicja == true))
                        {
                            Console.WriteLine("Podaj próg wyborczy dla koalicji (w procentach):");
                            while (true)
                            {
                                try
                                {
                                    string p = Console.ReadLine();
                                    ProgWyborczyDlaKoalicji = String.IsNullOrEmpty(p) ? 0 : Decimal.Parse(p) / 100M;
                                    if (ProgWyborczyDlaKoalicji < 0 || ProgWyborczyDlaKoalicji > 1)
                                    {
                                        throw new Exception("Wartość ta musi zawierać się w przedziale 0-100");
                                    }
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine("Wystąpił błąd podczas określania progu wyborczego dla koalicji. " + ex.Message + " Spróbuj ponownie.");
                                }
                            }
                        }
                        // Follows the same rules as the coalition threshold: it is asked only if
                        // some committee has MniejszoscNarodowa set and defaults to 0.
                        decimal ProgWyborczyDlaMniejszosciNarodowej = 0;
                        if (Komitety.Any(x => x.MniejszoscNarodowa == true))
                        {
                            Console.WriteLine("Podaj próg wyborczy dla mniejszości narodowej (w procentach):");
                            while (true)
                            {
                                try
                                {
                                    string p = Console.ReadLine();
                                    ProgWyborczyDlaMniejszosciNarodowej = String.IsNullOrEmpty(p) ? 0 : Decimal.Parse(p) / 100M;
                                    if (ProgWyborczyDlaMniejszosciNarodowej < 0 || ProgWyborczyDlaMniejszosciNarodowej > 1)
                                    {
                                        throw new Exception("Wartość ta musi zawierać się w przedziale 0-100");
                                    }
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine("Wystąpił błąd podczas określania progu wyborczego dla mniejszości narodowej. " + ex.Message + " Spróbuj ponownie.");
                                }
                            }
                        }
                        Console.WriteLine("Wybierz metodę, którą chcesz wyliczyć podział mandatow:");
                        Console.WriteLine("1 - Metoda D'Hontha");
                        Console.WriteLine("2 - Metoda Sainte-Laguë");
                        Console.WriteLine("3 - Zmodyfikowana metoda Sainte-Laguë");
                        Console.WriteLine("4 - Metoda Hare’a-Niemeyera");
                        string wybranaMetoda = String.Empty;
                        while (true)
                        {
                            try
                            {
                                wybranaMetoda = Console.ReadLine();
                                // Only the exact strings "1" to "4" are accepted, and the chosen
                                // string is passed unchanged to PodzielMandaty.
                                if (!new List<string> { "1", "2", "3", "4" }.Contains(wybranaMetoda))
                                {
                                    throw new Exception("Wybór metody nie powiódł się");
                                }
                                break;
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Wystąpił błąd podczas określania metody do podziału mandatów. " + ex.Message + " Spróbuj ponownie.");
                            }
                        }
                        // The lookups below expect this map to hold every committee, and an entry
                        // for every district that committee ran in. A missing key would throw and
                        // end the program through the outer catch.
                        Dictionary<Komitet, Dictionary<Okreg, int>> podzialMandatow = klk.PodzielMandaty(Komitety, Okregi, wybranaMetoda, ProgWyborczy, ProgWyborczyDlaKoalicji, ProgWyborczyDlaMniejszosciNarodowej);
                        Console.WriteLine("");
                        Console.WriteLine("Wyniki i podział mandatów po okręgach:");
                        foreach (Okreg okreg in Okregi)
                        {
                            Console.WriteLine($"{okreg.Nazwa} ({okreg.LiczbaMandatow} mandaty):");
                            // Keeps only the committees with a vote entry for this district and
                            // orders them by their votes there. The share is taken within this
                            // subset, so 1234 of 5000 district votes prints 24.68 after rounding
                            // to two places.
                            List<Komitet> KomitetyWOkregu = Komitety.Where(x => x.LiczbaGlosowPerOkreg.Any(y => y.Key == okreg.Numer)).OrderByDescending(x => x.LiczbaGlosowPerOkreg[okreg.Numer]).ToList();
                            foreach (Komitet komitet in KomitetyWOkregu)
                            {
                                Console.WriteLine($"{komitet.Nazwa}: {Math.Round(((komitet.LiczbaGlosowPerOkreg[okreg.Numer] / KomitetyWOkregu.Sum(x => x.LiczbaGlosowPerOkreg[okreg.Numer])) * 100M), 2)}% ({podzialMandatow[komitet][okreg]} mandaty)");
                            }
                            Console.WriteLine("");
                        }
                        // Grand total of all votes across committees and districts. It is the
                        // divisor for each committee's overall percentage.
                        decimal liczbaGlosowOgolem = Komitety.Sum(x => x.LiczbaGlosowPerOkreg.Values.Sum());
                        Console.WriteLine("");
                        Console.WriteLine($"Wyniki sumaryczne ({Okregi.Sum(x => x.LiczbaMandatow)} mandaty):");
                        foreach (Komitet komitet in Komitety)
                        {
                            // The seat total per committee is the sum of its per-district seats
                            // from the allocation map.
                            Console.WriteLine($"{komitet.Nazwa}: {Math.Round(((komitet.LiczbaGlosowPerOkreg.Values.Sum() / liczbaGlosowOgolem) * 100M), 2)}% ({podzialMandatow[komitet].Values.Sum()} mandaty)");
                        }
                        Console.WriteLine("");
                        Console.WriteLine("Czy zapisać dane do pliku .xlsx? (T - TAK)");
                        if (Console.ReadLine().ToUpper() == "T")
                        {
                            klk.ZapiszWynikiDoPlikuXLSX(podzialMandatow);
                        }
                        Console.WriteLine("Czy wykonać na podanych danych ponowne obliczenia ze zmienionymi parametrami? (T - TAK)");
                    }
                    while (Console.ReadLine().ToUpper() == "T");
                    Console.WriteLine("Czy wykonać obliczenia na nowych danych? (T - TAK)");
                    // Any answer other than T breaks out of the outer loop, and the program exits
                    // through the finally block.
                    if (Console.ReadLine().ToUpper() != "T")
                    {
                        break;
                    }
                    // The screen is cleared only before new data is loaded, not between reruns on
                    // the same data.
                    Console.Clear();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.ReadLine();
                return;
            }
            finally
            {
                Console.ReadLine();
            }
        }
    }
}
