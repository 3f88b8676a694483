/*
 * Loads electoral committees and districts from two JSON files, an Excel workbook or console
 * prompts, and then apportions each district's seats among the committees. Each loader returns the
 * committees and hands the districts back through its ref parameter. Committee votes are keyed by
 * district number, and PodzielMandaty looks them up with each district's Numer. The file loaders
 * wait for a console Enter, then show a Windows Forms file dialog on a separate STA thread and
 * join it, so callers run synchronously. PodzielMandaty applies a national threshold first and
 * then one of four seat-allocation methods in each district.
 */
using Newtonsoft.Json;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace KalkulatorWyborczy
{
    public partial class KalkulatorModule
    {
        /// <summary>
        /// Reads the district list from a first chosen JSON file and the committee list from a
        /// second, in that order, deserializing each with Json.NET into List&lt;Okreg&gt; and
        /// List&lt;Komitet&gt;. The districts are assigned to the ref argument before the committee
        /// dialog opens, so it is already replaced if the second step throws.
        /// </summary>
        public List<Komitet> PobierzKomitetyIOkregiZPlikuJSON(ref List<Okreg> listaOkregow)
        {
            try
            {
                var fileContent = string.Empty;
                // A file that cannot be read is handed from the dialog thread to this one.
                Exception bladOdczytu = null;

                // ReadLine waits for a whole line, so the user must press Enter before the dialog
                // appears.
                System.Console.WriteLine("Aby wczytać listę okręgów należy nacisnąć klawisz...");
                System.Console.ReadLine();
                // OpenFileDialog needs a single-threaded apartment, hence a dedicated thread set
                // to STA before Start. Join blocks until the dialog closes, after which
                // fileContent and bladOdczytu, written inside the lambda, can be read here.
                System.Threading.Thread th = new System.Threading.Thread(() =>
                {
                    using (OpenFileDialog openFileDialog = new OpenFileDialog())
                    {
                        openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        openFileDialog.Filter = "JSON Files (.json)|*.json";
                        openFileDialog.FilterIndex = 2;
                        // RestoreDirectory puts the process's current directory back after the
                        // dialog closes, so relative paths used elsewhere are not moved to the
                        // chosen folder.
                        openFileDialog.RestoreDirectory = true;

                        // On Cancel nothing is read and fileContent stays empty.
                        if (openFileDialog.ShowDialog() == DialogResult.OK)
                        {
                            try
                            {
                                //Read the contents of the file into a stream
                                var fileStream = openFileDialog.OpenFile();

                                // Disposing the reader also closes the stream returned by
                                // OpenFile.
                                using (StreamReader reader = new StreamReader(fileStream))
                                {
                                    fileContent = reader.ReadToEnd();
                                }
                            }
                            catch (Exception e)
                            {
                                bladOdczytu = e;
                            }
                        }
                    }
                });
                th.SetApartmentState(System.Threading.ApartmentState.STA);
                th.Start();
                th.Join();
                // The captured exception is rethrown on the calling thread, so an unreadable file
                // ends the method before any deserialization.
                if (bladOdczytu != null)
                    throw bladOdczytu;

                // The whole first file must be one JSON array of district objects; Json.NET fills
                // Okreg members by matching property names.
                listaOkregow = JsonConvert.DeserializeObject<List<Okreg>>(fileContent);
                // Cancelling the next dialog must not leave the districts to be read as committees.
                fileContent = string.Empty;


                System.Console.WriteLine("Aby wczytać listę komitetów należy nacisnąć klawisz...");
                System.Console.ReadLine();

                // Same dialog steps as the first thread. bladOdczytu is still null at this point,
                // because any earlier error was already thrown, so a non-null value after Join can
                // only come from this dialog.
                System.Threading.Thread th2 = new System.Threading.Thread(() =>
                {
                    using (OpenFileDialog openFileDialog = new OpenFileDialog())
                    {
                        openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        openFileDialog.Filter = "JSON Files (.json)|*.json";
                        openFileDialog.FilterIndex = 2;
                        openFileDialog.RestoreDirectory = true;

                        if (openFileDialog.ShowDialog() == DialogResult.OK)
                        {
                            try
                            {
                                //Read the contents of the file into a stream
                                var fileStream = openFileDialog.OpenFile();

                                using (StreamReader reader = new StreamReader(fileStream))
                                {
                                    fileContent = reader.ReadToEnd();
                                }
                            }
                            catch (Exception e)
                            {
                                bladOdczytu = e;
                            }
                        }
                    }
                });
                th2.SetApartmentState(System.Threading.ApartmentState.STA);
                th2.Start();
                th2.Join();
                if (bladOdczytu != null)
                    throw bladOdczytu;

                // The second file is deserialized the same way into committees, whose vote maps
                // are looked up by the district numbers loaded above.
                var listaKomitetow = JsonConvert.DeserializeObject<List<Komitet>>(fileContent);
                return listaKomitetow;
            }
            catch (Exception e)
            {
                throw e;
            }
        }













        /// <summary>
        /// Reads districts, committees and votes from three named sheets of one workbook chosen in
        /// a file dialog: Okręgi, Komitety and Wyniki. The vote of the committee on Komitety row r
        /// in the district on Okręgi row k sits in Wyniki cell (k, r), so Wyniki has districts down
        /// the rows and committees across the columns. Each stage wraps its failure in an exception
        /// whose message names that stage.
        /// </summary>
        public List<Komitet> PobierzKomitetyIOkregiZPlikuXLSX(ref List<Okreg> listaOkregow)
        {
            try
            {
                var filePath = string.Empty;

                System.Console.WriteLine("Aby wczytać plik z danymi należy nacisnąć klawisz...");
                System.Console.ReadLine();
                System.Threading.Thread th = new System.Threading.Thread(() =>
                {
                    using (OpenFileDialog openFileDialog = new OpenFileDialog())
                    {
                        openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        openFileDialog.Filter = "Excel Files|*.xls;*.xlsx";
                        openFileDialog.FilterIndex = 2;
                        openFileDialog.RestoreDirectory = true;

                        // Only the chosen path is kept here; the workbook itself is opened after
                        // Join, on the calling thread.
                        if (openFileDialog.ShowDialog() == DialogResult.OK)
                        {
                            //Get the path of specified file
                            filePath = openFileDialog.FileName;
                        }
                    }
                });
                th.SetApartmentState(System.Threading.ApartmentState.STA);
                th.Start();
                th.Join();

                // Both lists are built fresh, so whatever the ref argument held before is
                // discarded.
                listaOkregow = new List<Okreg>();
                var listaKomitetow = new List<Komitet>();
                // The using block disposes the package only after all three sheets have been read.
                using (var package = new ExcelPackage(new FileInfo(filePath)))
                {
                    ExcelWorksheet okregiWorksheet = null;
                    ExcelWorksheet komitetyWorksheet = null;
                    ExcelWorksheet wynikiWorksheet = null;

                    var i = 1;
                    int totalRows;
                    try
                    {
                        //Pobranie informacji o kolejnych arkuszach

                        okregiWorksheet = package.Workbook.Worksheets["Okręgi"];
                        komitetyWorksheet = package.Workbook.Worksheets["Komitety"];
                        wynikiWorksheet = package.Workbook.Worksheets["Wyniki"];

                    }
                    catch (Exception e)
                    {
                        throw new Exception("Wystąpił błąd podczas wczytywania danych o arkuszach. " + e.Message);
                    }


                    try
                    {
                        //Pobranie liczby mandatów do podziału dla każdego z okręgów

                        totalRows = 101;
                        i = 3;
                        // Row 1 is treated as a header; rows 2 to 101 allow up to 100 districts,
                        // and totalRows is reused below as the last Wyniki row.
                        for (int row = 2; row <= totalRows; row++)
                        {
                            var current_i = i;
                            // Post-decrement reads the seat count from column 3 and leaves
                            // current_i at 2, so the next reads take the name from column 2 and
                            // the number from column 1. A row without a seat count is skipped, and
                            // the gap does not stop the scan.
                            var liczbaMandatow = okregiWorksheet.Cells[row, current_i--].Value?.ToString();
                            if (!string.IsNullOrEmpty(liczbaMandatow))
                            {
                                var nazwaOkregu = okregiWorksheet.Cells[row, current_i--].Value?.ToString();
                                // An empty name falls back to the row position, e.g. row 5 gives
                                // Okręg wyborczy nr 4.
                                if (string.IsNullOrEmpty(nazwaOkregu))
                                    nazwaOkregu = "Okręg wyborczy nr " + (row - 1);
                                // A missing or non-integer number becomes 0 through TryParse. A
                                // seat count that is not an integer makes int.Parse throw and ends
                                // with the district error message.
                                int.TryParse(okregiWorksheet.Cells[row, current_i].Value?.ToString(), out var numerOkregu);

                                listaOkregow.Add(new Okreg
                                {
                                    Numer = numerOkregu,
                                    Nazwa = nazwaOkregu,
                                    LiczbaMandatow = int.Parse(liczbaMandatow)
                                });
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        throw new Exception("Wystąpił błąd podczas pobierania danych o okręgach. " + e.Message);
                    }


                    try
                    {
                        //Pobranie informacji o komitetach i wynikach uzyskanych per okrąg
                        int current_i;


                        current_i = 1;

                        var totalKomitetRows = 31;
                        i = 4;
                        // Wyniki row k holds the votes for district k - 1, so the same 101-row
                        // limit applies to the vote columns.
                        var totalOkregRows = totalRows;

                        // Komitety rows 2 to 31 give up to 30 committees; row is both the
                        // committee's Komitety row and its Wyniki column.
                        for (int row = 2; row <= totalKomitetRows; row++)
                        {
                            // The committee row is read only if "Wyniki" has some value in the
                            // committee's own column, rows 2 to totalOkregRows.
                            if (!wynikiWorksheet.Cells[2, row, totalOkregRows, row].All(x => x.Value == null))
                            {
                                current_i = i;
                                // Column 4 marks a national minority and column 3 a coalition.
                                // Only the exact text TAK sets a flag; empty or any other text
                                // leaves it false.
                                var mniejszoscNarodowa = komitetyWorksheet.Cells[row, current_i].Value != null ? komitetyWorksheet.Cells[row, current_i].Value.ToString() == "TAK" : false;
                                current_i--;
                                var koalicja = komitetyWorksheet.Cells[row, current_i].Value != null ? komitetyWorksheet.Cells[row, current_i].Value.ToString() == "TAK" : false;
                                current_i--;
                                // The name comes from column 2, or from column 1 if column 2 is
                                // empty, or finally from the row position, e.g. row 3 gives
                                // Komitet wyborczy nr 2.
                                var nazwaKomitetu = komitetyWorksheet.Cells[row, current_i].Value != null ? komitetyWorksheet.Cells[row, current_i].Value.ToString() : (komitetyWorksheet.Cells[row, current_i - 1].Value != null ? komitetyWorksheet.Cells[row, current_i - 1].Value.ToString() : "Komitet wyborczy nr " + (row - 1));

                                var komitet = new Komitet();
                                komitet.Nazwa = nazwaKomitetu;
                                komitet.Koalicja = koalicja;
                                komitet.MniejszoscNarodowa = mniejszoscNarodowa;


                                // kol runs over the Wyniki rows, and the vote key is kol - 1, the
                                // district's row position, not the Numer read from Okręgi column
                                // 1. PodzielMandaty finds these votes only where the two agree.
                                for (int kol = 2; kol <= totalOkregRows; kol++)
                                {
                                    var okreg = kol - 1;
                                    // Spaces are removed so that grouped figures such as 12 345
                                    // parse. decimal.Parse then uses the current culture, and an
                                    // unparseable cell ends with the committee error message.
                                    var liczbaGlosow = wynikiWorksheet.Cells[kol, row].Value?.ToString().Replace(" ", "");
                                    if (!string.IsNullOrEmpty(liczbaGlosow))
                                    {
                                        komitet.LiczbaGlosowPerOkreg.Add(okreg, decimal.Parse(liczbaGlosow));
                                    }
                                }
                                // A committee with no positive vote anywhere, such as a column of
                                // zeros, is left out of the returned list.
                                if (komitet.LiczbaGlosowPerOkreg.Any(x => x.Value > 0))
                                    listaKomitetow.Add(komitet);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Wystąpił błąd podczas pobierania danych o komitetach i wynikach. " + e.Message);
                    }
                }

                return listaKomitetow;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Builds committees and districts from console answers. It first asks the committee count
        /// and each committee's name and flags, then the district count and, for each district, its
        /// name, seat count and one vote total for every committee already entered. Numeric and
        /// flag prompts repeat until the answer parses, so a bad entry is asked for again instead
        /// of ending the method.
        /// </summary>
        public List<Komitet> WprowadzKomitetyIOkregiRecznie(ref List<Okreg> listaOkregow)
        {
            try
            {
                var listaKomitetow = new List<Komitet>();


                Console.WriteLine("Podaj liczbę komitetów, które chcesz wprowadzić:");
                int liczbaKomitetow;
                while (true)
                {
                    try
                    {
                        // int.Parse throws on empty or non-numeric text, and the catch turns that
                        // into a retry. A zero or negative count is accepted and simply enters no
                        // committees.
                        liczbaKomitetow = int.Parse(Console.ReadLine());
                        break;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Wystąpił błąd podczas określania liczby komitetów. " + e.Message + " Spróbuj ponownie.");
                    }
                }

                for (int i = 1; i <= liczbaKomitetow; i++)
                {
                    var komitet = new Komitet();


                    Console.WriteLine("Podaj nazwę komitetu nr " + i);
                    var input = Console.ReadLine();
                    // An empty answer names the committee by its position, e.g. Komitet wyborczy
                    // nr 3.
                    komitet.Nazwa = (!string.IsNullOrEmpty(input) ? input : "Komitet wyborczy nr " + i);
                    // The committee is added to the list before its flags are asked; the flags are
                    // then set on the same object.
                    listaKomitetow.Add(komitet);

                    Console.WriteLine("Czy komitet jest koalicją? (T - TAK)");
                    while (true)
                    {
                        try
                        {
                            // ToUpper makes t and T both mean yes, and an empty line means no. Any
                            // other text throws into the catch, which prints the message and asks
                            // again.
                            switch (Console.ReadLine().ToUpper())
                            {
                                case "T":
                                    komitet.Koalicja = true;
                                    break;
                                case "":
                                    komitet.Koalicja = false;
                                    break;
                                default:
                                    throw new Exception("Wprowadzona wartość jest nieprawidłowa");
                            }
                            break;
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Wystąpił błąd podczas określania, czy komitet jest koalicją. " + e.Message + " Spróbuj ponownie.");
                        }
                    }


                    Console.WriteLine("Czy komitet jest mniejszością narodową? (T - TAK)");
                    while (true)
                    {
                        try
                        {
                            // Same yes/no rule as the coalition flag.
                            switch (Console.ReadLine().ToUpper())
                            {
                                case "T":
                                    komitet.MniejszoscNarodowa = true;
                                    break;
                                case "":
                                    komitet.MniejszoscNarodowa = false;
                                    break;
                                default:
                                    throw new Exception("Wprowadzona wartość jest nieprawidłowa");
                            }
                            break;
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Wystąpił błąd podczas określania, czy komitet jest mniejszością narodową. " + e.Message + " Spróbuj ponownie.");
                        }
                    }
                }






                Console.WriteLine("Podaj liczbę okregów, które chcesz wprowadzić:");
                int liczbaOkregow;
                while (true)
                {
                    try
                    {
                        liczbaOkregow = int.Parse(Console.ReadLine());
                        break;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Wystąpił błąd podczas określania liczby okregów. " + e.Message + " Spróbuj ponownie.");
                    }
                }

                // Districts are numbered 1, 2, 3 in entry order, and that Numer is the key under
                // which each committee's votes for the district are stored below.
                listaOkregow = new List<Okreg>();
                for (int okreg = 1; okreg <= liczbaOkregow; okreg++)
                {
                    var okregItem = new Okreg();
                    okregItem.Numer = okreg;


                    Console.WriteLine("Podaj nazwę okręgu:");
                    var input = Console.ReadLine();
                    okregItem.Nazwa = (!string.IsNullOrEmpty(input) ? input : "Okręg wyborczy nr " + okreg);


                    Console.WriteLine("Podaj liczbę mandatów do podziału:");
                    int liczbaMandatow;
                    while (true)
                    {
                        try
                        {
                            liczbaMandatow = int.Parse(Console.ReadLine());
                            break;
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Wystąpił błąd podczas określania liczby mandatów do podziału. " + e.Message + " Spróbuj ponownie.");
                        }
                    }
                    okregItem.LiczbaMandatow = liczbaMandatow;


                    // One vote prompt for this district per committee, in the order the committees
                    // were entered.
                    foreach (var komitet in listaKomitetow)
                    {
                        Console.WriteLine("Podaj ilość głosów, uzyskaną przez komitet: " + komitet.Nazwa + " w okręgu " + okregItem.Nazwa + " (Jeśli komitet nie startuje w tym okręgu, to należy nacisnąć ENTER bez wprowadzania wartości)");
                        while (true)
                        {
                            try
                            {
                                decimal liczbaGlosow;
                                var input2 = Console.ReadLine();
                                // An empty line records nothing, so the committee has no entry for
                                // this district and is treated as not standing there. Each
                                // district number is used once per committee, so Add never meets a
                                // duplicate key.
                                if (!string.IsNullOrEmpty(input2))
                                {
                                    liczbaGlosow = decimal.Parse(input2);
                                    komitet.LiczbaGlosowPerOkreg.Add(okregItem.Numer, liczbaGlosow);
                                }
                                break;
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("Wystąpił błąd podczas określania ilości głosów uzyskanych przez komitet. " + e.Message + " Spróbuj ponownie.");
                            }
                        }
                    }
                    // The district is appended only after all its votes are entered.
                    listaOkregow.Add(okregItem);
                }

                return listaKomitetow;
            }
            catch (Exception e)
            {
                throw e;
            }
        }




        /// <summary>
        /// Returns, for every committee, a map from district to seats won. A committee qualifies
        /// nationally when its share of all votes, as a percent rounded to two places, reaches its
        /// threshold. The thresholds are given as fractions and scaled to percent: the
        /// national-minority one if that flag is set, else the coalition one, else the general one.
        /// In each district, only qualifying committees with positive votes there compete, under
        /// metoda 1 to 4.
        /// </summary>
        public Dictionary<Komitet, Dictionary<Okreg, int>> PodzielMandaty(List<Komitet> komitety, List<Okreg> okregi, string metoda, decimal progWyborczy, decimal progWyborczyKoalicja, decimal progWyborczyMniejszoscNarodowa)
        {
            try
            {
                var wynik = new Dictionary<Komitet, Dictionary<Okreg, int>>();
                // Pętla po komitetach - dodanie do wyniku 
                foreach (var komitet in komitety)
                {
                    wynik.Add(komitet, new Dictionary<Okreg, int>());
                }
                // sumaGlosow adds every committee's votes across all districts, below-threshold
                // ones included. If the total is zero, the decimal division in the next statement
                // throws as soon as any committee is tested.
                var sumaGlosow = komitety.Sum(x => x.LiczbaGlosowPerOkreg.Values.Sum());
                // Example: 1,234 of 25,000 votes is 4.936 percent, rounded to 4.94. That misses a
                // 0.05 threshold (5.00) but clears a 0.03 minority threshold.
                var komitetyPowyzejWstepnegoProguWyborczego = komitety
                    .Where(x => Math.Round(x.LiczbaGlosowPerOkreg.Values.Sum() / sumaGlosow * 100, 2) >= Math.Round((x.MniejszoscNarodowa ? progWyborczyMniejszoscNarodowa : x.Koalicja ? progWyborczyKoalicja : progWyborczy) * 100, 2)).ToList();

                foreach (var okreg in okregi)
                {

                    // If no committee passes nationally, no district is added to any map, so every
                    // inner dictionary stays empty instead of holding zeros.
                    if (komitetyPowyzejWstepnegoProguWyborczego.Any())
                    {
                        // Dodanie do wyniku uzyskanych mandatów per okrąg, które z początku wynoszą 0
                        foreach (var komitet in komitety)
                        {
                            // Zeros are added for all committees, below-threshold ones included,
                            // so every committee has an entry for each district handled here.
                            wynik[komitet].Add(okreg, 0);
                        }

                        // Określenie komitetów, które przekroczyły próg wyborczy dla danego okręgu, na podstawie wyżej określonej listy, 
                        // a także posortowanie ich wstępnie według ilości głosów uzyskanych przez komitet
                        var komitetyNadProgiemWyborczymDlaTegoOkregu = komitetyPowyzejWstepnegoProguWyborczego
                            .Where(x => x.LiczbaGlosowPerOkreg.FirstOrDefault(y => y.Key == okreg.Numer).Value > 0)
                            .OrderByDescending(x => x.LiczbaGlosowPerOkreg.FirstOrDefault(y => y.Key == okreg.Numer).Value).ToList();

                        // Holds each competing committee's next divisor; each seat goes to the
                        // highest quotient of district votes over that divisor.
                        Dictionary<Komitet, decimal> aktualneDzielnikiKomitetow;
                        // Any metoda other than 1 to 4 matches no case and leaves every committee
                        // at 0 seats in this district.
                        switch (metoda)
                        {
                            case "1":
                            case "2":
                            case "3":
                                aktualneDzielnikiKomitetow = new Dictionary<Komitet, decimal>();
                                // Metoda 1, 2 i 3 podzielenia mandatów i uzyskania wyniku
                                // Przypisanie mandatom per okręg początkowego dzielnika
                                if (metoda == "3")
                                {
                                    foreach (var komitet in komitetyNadProgiemWyborczymDlaTegoOkregu)
                                    {
                                        // Method 3 starts every divisor at 1.4, which makes each
                                        // committee's first quotient smaller than its votes.
                                        aktualneDzielnikiKomitetow.Add(komitet, 1.4M);
                                    }
                                }
                                else
                                {
                                    foreach (var komitet in komitetyNadProgiemWyborczymDlaTegoOkregu)
                                    {
                                        // Methods 1 and 2 start every divisor at 1.
                                        aktualneDzielnikiKomitetow.Add(komitet, 1);
                                    }
                                }

                                // Pętla po mandatach; where no committee passed the threshold
                                // in this district, its seats stay unassigned.
                                for (int i = 0; i < okreg.LiczbaMandatow && komitetyNadProgiemWyborczymDlaTegoOkregu.Any(); i++)
                                {
                                    // Pobranie najlepszego komitetu dla danego mandatu dla danego okręgu
                                    var najwyzszyAktualnyIloraz = komitetyNadProgiemWyborczymDlaTegoOkregu.Max(x => x.LiczbaGlosowPerOkreg.FirstOrDefault(y => y.Key == okreg.Numer).Value / aktualneDzielnikiKomitetow[x]);
                                    // Ties go to the first committee in the list, the one with
                                    // more votes in the district. Equal vote totals keep input
                                    // order, because OrderByDescending is stable.
                                    var komitetZNajwyzszymAktualnymIlorazem = komitetyNadProgiemWyborczymDlaTegoOkregu.FirstOrDefault(x => x.LiczbaGlosowPerOkreg.FirstOrDefault(y => y.Key == okreg.Numer).Value / aktualneDzielnikiKomitetow[x] == najwyzszyAktualnyIloraz);
                                    // Example for method 1 with 3 seats, A 1000 and B 600: A wins
                                    // at 1000/1, then B's 600/1 beats A's 1000/2, then A's 500
                                    // beats B's 300, giving A 2 and B 1.
                                    wynik[komitetZNajwyzszymAktualnymIlorazem][okreg]++;

                                    switch (metoda)
                                    {
                                        case "1":
                                            // Method 1 divides by 1, 2, 3, 4 and so on, the
                                            // D'Hondt sequence.
                                            aktualneDzielnikiKomitetow[komitetZNajwyzszymAktualnymIlorazem]++;
                                            break;
                                        case "2":
                                        case "3":
                                            // Adding 2 and truncating gives 1, 3, 5 for method 2
                                            // and 1.4, 3, 5 for method 3, since Truncate(3.4) is
                                            // 3. These are the Sainte-Laguë divisors, with method
                                            // 3 using the modified first divisor.
                                            aktualneDzielnikiKomitetow[komitetZNajwyzszymAktualnymIlorazem] = Math.Truncate(aktualneDzielnikiKomitetow[komitetZNajwyzszymAktualnymIlorazem] + 2);
                                            break;
                                    }
                                }
                                break;
                            case "4":
                                // Metoda 4 podzielenia mandatów i uzyskania wyniku
                                // Each committee's quota is the district's seats times its votes
                                // over the votes here of all committees over the threshold.
                                var sumaGlosowWOkregu = komitetyNadProgiemWyborczymDlaTegoOkregu.Sum(x => x.LiczbaGlosowPerOkreg.FirstOrDefault(y => y.Key == okreg.Numer).Value);
                                // With no competing committee in the district, ToDictionary runs
                                // over nothing, so the zero sum is never used as a divisor and all
                                // seats stay unassigned.
                                var ilorazy = komitetyNadProgiemWyborczymDlaTegoOkregu.ToDictionary(x => x, x => x.LiczbaGlosowPerOkreg.FirstOrDefault(y => y.Key == okreg.Numer).Value * okreg.LiczbaMandatow / sumaGlosowWOkregu);

                                var liczbaMandatowDoPodzialu = okreg.LiczbaMandatow;


                                // Przydzielenie mandatów według części całkowitej ilorazu
                                foreach (var komitet in komitetyNadProgiemWyborczymDlaTegoOkregu)
                                {
                                    // Each competing committee first gets the whole part of its
                                    // quota, and that amount is subtracted from the seats still to
                                    // be shared out.
                                    wynik[komitet][okreg] = (int)Math.Floor(ilorazy[komitet]);

                                    liczbaMandatowDoPodzialu -= wynik[komitet][okreg];
                                }


                                // Przydzielenie pozostałych mandatów
                                if (liczbaMandatowDoPodzialu != 0)
                                {
                                    // Remaining seats go one each to the committees with the
                                    // largest fractional parts. Example with 5 seats and A 600, B
                                    // 300, C 100: quotas 3.0, 1.5 and 0.5 give floors 3, 1 and 0,
                                    // leaving one seat. B and C tie at 0.5, so the order in which
                                    // ilorazy is enumerated settles which of them gets it.
                                    foreach (var komitet in ilorazy.OrderByDescending(x => x.Value - Math.Floor(x.Value)).Take(liczbaMandatowDoPodzialu).Select(x => x.Key).ToList())
                                    {
                                        wynik[komitet][okreg]++;
                                    }
                                }
                                break;
                        }
                    }
                }


                return wynik;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
