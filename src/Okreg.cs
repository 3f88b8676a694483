namespace KalkulatorWyborczy
{
    public class Okreg
    {
        /// <summary>
        /// Okręg nr 1
        /// </summary>
        public int Numer { get; set; }
        /// <summary>
        /// Warszawa Śródmieście
        /// </summary>
        public string Nazwa { get; set; }
        /// <summary>
        /// This is the district's seat total, written to column 3 of the seat sheet.
        /// </summary>
        public int LiczbaMandatow { get; set; }
    }
}
