/*
 * Writes Excel workbooks through EPPlus (OfficeOpenXml): an empty input template, and a results
 * workbook with one sheet of seats and one of vote shares in percent. In both, each committee of
 * the input becomes a column and each district a row. Both methods build the whole package in
 * memory first, then show a save dialog on a separate single-threaded-apartment thread and wait
 * for it with Join. The save runs inside that thread while the package is still undisposed. A save
 * error is stored in a captured local and rethrown on the caller's thread; cancelling the dialog
 * writes nothing and returns normally.
 */
using OfficeOpenXml;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using System.Threading;
using System.Windows.Forms;
using System.Windows;

namespace KalkulatorWyborczy
{
    public partial class KalkulatorModule
    {
        /// <summary>
        /// Saves an empty workbook with the "Okręgi", "Komitety" and "Wyniki" worksheets that
        /// PobierzKomitetyIOkregiZPlikuXLSX reads, each with its header row only.
        /// </summary>
        public void GenerujSzablonDanychXLSX()
        {
            try
            {
                using (ExcelPackage package = new ExcelPackage())
                {
                    ExcelWorksheet okregiWorksheet = package.Workbook.Worksheets.Add("Okręgi");
                    okregiWorksheet.Cells[1, 1].Value = "Numer okręgu";
                    okregiWorksheet.Cells[1, 2].Value = "Nazwa okręgu";
                    okregiWorksheet.Cells[1, 3].Value = "Liczba mandatów";
                    okregiWorksheet.Row(1).Style.Font.Bold = true;

                    ExcelWorksheet komitetyWorksheet = package.Workbook.Worksheets.Add("Komitety");
                    komitetyWorksheet.Cells[1, 1].Value = "Numer komitetu";
                    komitetyWorksheet.Cells[1, 2].Value = "Nazwa komitetu";
                    komitetyWorksheet.Cells[1, 3].Value = "Koalicja (TAK)";
                    komitetyWorksheet.Cells[1, 4].Value = "Mniejszość narodowa (TAK)";
                    komitetyWorksheet.Row(1).Style.Font.Bold = true;

                    // Row 1 and column A are labels: the votes of the committee in row r of
                    // "Komitety" go in column r, those of the district in row d of "Okręgi" in row d.
                    ExcelWorksheet wynikiWorksheet = package.Workbook.Worksheets.Add("Wyniki");
                    wynikiWorksheet.Cells[1, 1].Value = "Okręg \\ Komitet";
                    wynikiWorksheet.Row(1).Style.Font.Bold = true;

                    Exception bladZapisu = null;
                    // The dialog gets its own thread because SaveFileDialog needs a
                    // single-threaded apartment, and the caller's thread may not be one; the
                    // captured package is saved from there before the using block disposes it.
                    Thread exportThread = new Thread(() =>
                    {
                        using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                        {
                            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                            saveFileDialog.Filter = "Excel Files|*.xlsx";
                            saveFileDialog.FileName = "szablon_danych.xlsx";
                            saveFileDialog.RestoreDirectory = true;

                            if (saveFileDialog.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    package.SaveAs(new FileInfo(saveFileDialog.FileName));
                                }
                                catch (Exception ex)
                                {
                                    // An exception thrown inside the thread would not reach the
                                    // caller, so it is kept here and rethrown after Join.
                                    bladZapisu = ex;
                                }
                            }
                        }
                    });
                    exportThread.SetApartmentState(ApartmentState.STA);
                    exportThread.Start();
                    // Join blocks the caller until the dialog is closed and any save has finished,
                    // so bladZapisu is final when it is read next.
                    exportThread.Join();
                    if (bladZapisu != null)
                        throw bladZapisu;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds two sheets from a committee-to-(district-to-seats) map and lets the user save
        /// them. Rows are filled by position, so each committee's inner dictionary must list the
        /// same districts in the same order, or values land beside the wrong district labels.
        /// </summary>
        public void ZapiszWynikiDoPlikuXLSX(Dictionary<Komitet, Dictionary<Okreg, int>> podzialMandatow)
        {
            try
            {

                using (ExcelPackage package = new ExcelPackage())
                {
                    ExcelWorksheet worksheet1 = package.Workbook.Worksheets.Add("Podział mandatów");
                    // Columns 1 to 3 hold district number, name and seat count; after the three
                    // headers nextColumn is 4, the first committee column.
                    int nextColumn = 1;

                    int row = 1;
                    worksheet1.Cells[row, nextColumn].Value = "Numer okręgu";
                    worksheet1.Column(nextColumn).Width = 15;
                    // This styles the whole of column 1 bold, not just its header.
                    worksheet1.Column(nextColumn++).Style.Font.Bold = true;
                    worksheet1.Cells[row, nextColumn].Value = "Nazwa okręgu";
                    worksheet1.Column(nextColumn++).Width = 20;
                    worksheet1.Cells[row, nextColumn].Value = "Liczba mandatów w okręgu";
                    worksheet1.Column(nextColumn++).Width = 16;
                    worksheet1.Row(row).Style.Font.Bold = true;
                    worksheet1.Row(row).Height = 100;
                    foreach (var liczbaMandatowPerKomitet in podzialMandatow)
                    {
                        // Each committee restarts at row 1, writing its name as the column header
                        // and its district values below, so district rows are rewritten
                        // identically by every committee.
                        row = 1;

                        worksheet1.Cells[row++, nextColumn].Value = liczbaMandatowPerKomitet.Key.Nazwa;
                        foreach (var liczbaMandatowPerOkreg in liczbaMandatowPerKomitet.Value)
                        {
                            worksheet1.Cells[row, 1].Value = liczbaMandatowPerOkreg.Key.Numer;
                            worksheet1.Cells[row, 2].Value = liczbaMandatowPerOkreg.Key.Nazwa;
                            worksheet1.Cells[row, 2].Style.Font.Bold = true;
                            worksheet1.Cells[row, 3].Value = liczbaMandatowPerOkreg.Key.LiczbaMandatow;
                            worksheet1.Cells[row, 3].Style.Font.UnderLine = true;
                            worksheet1.Cells[row, nextColumn].Value = liczbaMandatowPerOkreg.Value;
                            row++;
                        }
                        // After the inner loop, row is one past the last district, which makes it
                        // the totals row.
                        worksheet1.Row(row).Style.Font.Bold = true;
                        worksheet1.Cells[row, 2].Value = "SUMA";
                        // Grand total of seats over all committees and districts, the same for
                        // every iteration; for committees holding 3 and 5 seats it is 8.
                        worksheet1.Cells[row, 3].Value = podzialMandatow.Values.Sum(x => x.Values.Sum());
                        worksheet1.Cells[row, 3].Style.Font.UnderLine = true;
                        worksheet1.Cells[row, nextColumn].Value = liczbaMandatowPerKomitet.Value.Values.Sum();


                        // The column counter advances only after the committee's last cell, so
                        // nextColumn - 1 is always the last column written.
                        worksheet1.Column(nextColumn++).Width = 17.5;
                    }
                    // The range ends at the totals row and last committee column; with an empty
                    // map row stays 1 and nextColumn - 1 is 3, so only the header row is styled.
                    worksheet1.Cells[1, 1, row, nextColumn - 1].Style.WrapText = true;
                    worksheet1.Cells[1, 1, row, nextColumn - 1].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
                    worksheet1.Cells[1, 1, row, nextColumn - 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;

                    worksheet1.Protection.IsProtected = false;
                    worksheet1.Protection.AllowSelectLockedCells = false;


                    ExcelWorksheet worksheet2 = package.Workbook.Worksheets.Add("Wyniki głosowania (%)");

                    nextColumn = 1;
                    row = 1;
                    worksheet2.Cells[row, nextColumn].Value = "Numer okręgu";
                    worksheet2.Column(nextColumn++).Width = 15;
                    worksheet2.Cells[row, nextColumn].Value = "Nazwa okręgu";
                    worksheet2.Column(nextColumn++).Width = 20;
                    worksheet2.Row(row).Style.Font.Bold = true;
                    worksheet2.Row(row).Height = 100;
                    // Total votes of all committees in all districts; it is the denominator of
                    // each committee's overall share on the totals row.
                    decimal liczbaGlosowOgolem = podzialMandatow.Select(x=>x.Key).Distinct().Sum(x=>x.LiczbaGlosowPerOkreg.Values.Sum());
                    foreach (var liczbaMandatowPerKomitet in podzialMandatow)
                    {
                        row = 1;

                        worksheet2.Cells[row++, nextColumn].Value = liczbaMandatowPerKomitet.Key.Nazwa;
                        // Districts come from the seat map, not from the committee's vote
                        // dictionary, so the rows match the first sheet.
                        foreach (Okreg okreg in liczbaMandatowPerKomitet.Value.Select(x=>x.Key)) 
                        {
                            worksheet2.Cells[row, 1].Value = okreg.Numer;
                            worksheet2.Cells[row, 1].Style.Font.Bold = true;
                            worksheet2.Cells[row, 2].Value = okreg.Nazwa;
                            worksheet2.Cells[row, 2].Style.Font.Bold = true;
                            // A committee with no vote entry for this district leaves its cell
                            // empty instead of failing on the dictionary lookup.
                            if (liczbaMandatowPerKomitet.Key.LiczbaGlosowPerOkreg.Any(x=>x.Key == okreg.Numer))
                                worksheet2.Cells[row, nextColumn].Value = Math.Round(liczbaMandatowPerKomitet.Key.LiczbaGlosowPerOkreg[okreg.Numer] / podzialMandatow.Select(x => x.Key).SelectMany(x => x.LiczbaGlosowPerOkreg).Where(x => x.Key == okreg.Numer).Select(x => x.Value).Sum() * 100, 2);
                            row++;
                        }
                        worksheet2.Row(row).Style.Font.Bold = true;
                        worksheet2.Cells[row, 2].Value = "SUMA";
                        // Overall share across all districts: 30,000 of 120,000 total votes gives
                        // 25.00.
                        worksheet2.Cells[row, nextColumn].Value = Math.Round(liczbaMandatowPerKomitet.Key.LiczbaGlosowPerOkreg.Values.Sum() / liczbaGlosowOgolem * 100, 2);
                        worksheet2.Column(nextColumn++).Width = 17.5;
                    }
                    worksheet2.Cells[1, 1, row, nextColumn - 1].Style.WrapText = true;
                    worksheet2.Cells[1, 1, row, nextColumn - 1].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
                    worksheet2.Cells[1, 1, row, nextColumn - 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;

                    worksheet2.Protection.IsProtected = false;
                    worksheet2.Protection.AllowSelectLockedCells = false;

                    string filePath = null;
                    Exception bladZapisu = null;
                    Thread exportThread = new Thread(() =>
                    {
                        using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                        {
                            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                            saveFileDialog.Filter = "Excel Files|*.xlsx";
                            saveFileDialog.FileName = "podzial_mandatow.xlsx";
                            saveFileDialog.FilterIndex = 2;
                            saveFileDialog.RestoreDirectory = true;

                            if (saveFileDialog.ShowDialog() == DialogResult.OK)
                            {
                                // The save happens inside the thread while package is still open.
                                // If the user cancels, nothing is written. A failed save is handed
                                // to the calling thread, which throws it after Join.
                                filePath = saveFileDialog.FileName;
                                try
                                {
                                    package.SaveAs(new FileInfo(filePath));
                                }
                                catch (Exception ex)
                                {
                                    bladZapisu = ex;
                                }
                            }
                        }
                    });
                    // SaveFileDialog requires a single-threaded apartment, which must be set
                    // before Start.
                    exportThread.SetApartmentState(ApartmentState.STA);
                    exportThread.Start();
                    // After Join, bladZapisu holds any save error and can be checked safely.
                    exportThread.Join();
                    if (bladZapisu != null)
                        throw bladZapisu;
                }
            }
            catch (Exception ex)
            {
                // Errors from building the sheets and the save error rethrown above both reach the
                // caller from here.
                throw ex;
            }
        }
    }
}
