using System;
using System.Text;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using System.Drawing;
using System.Xml;
using System.Data;

namespace ManikinCommunication.HighScore.Export
{
    public static class ExportXml
    {
        #region CSV export constant-defintions
        /// <summary>
        /// The header texts are written to the CSV and to the spreadsheet in the order Name, Score,
        /// Date, Time; the spreadsheet switch maps columns 0-3 to them by position.
        /// </summary>
        private const string NAME_STR = "Name";         // KEEP THIS ORDER - USED TO SET HEADER TO SPREADSHEET FORM!!!
        private const string SCORE_STR = "Score (%)";   // KEEP THIS ORDER - USED TO SET HEADER TO SPREADSHEET FORM!!!
        private const string DATE_STR = "Date";         // KEEP THIS ORDER - USED TO SET HEADER TO SPREADSHEET FORM!!!
        private const string TIME_STR = "Time";         // KEEP THIS ORDER - USED TO SET HEADER TO SPREADSHEET FORM!!!
        /// <summary>
        /// Header for any source column beyond the fourth.
        /// </summary>
        private const string DEFAULT_STR = "??????";    // KEEP THIS ORDER - USED TO SET HEADER TO SPREADSHEET FORM!!!

        private const string RESULT_HEADER_STR = "Results - SkillReporter";
        #endregion

        /// <summary>
        /// Opens a dialog for file selection. The selected file is returned - or a empty string if dialog cancelled.
        /// </summary>
        /// <returns>A file path with either csv- or xls(x)-extension.</returns>
        internal static string GetNewExportFileName()
        {
            string destinationFile = string.Empty;

            using (SaveFileDialog saveExportDialog = new SaveFileDialog())
            {
                string csvFilter = GetAvailableExtensions();

                saveExportDialog.Filter = csvFilter;
                saveExportDialog.DefaultExt = "csv";
                saveExportDialog.FilterIndex = 1;
                // The dialog does not ask before overwriting an existing file.
                saveExportDialog.OverwritePrompt = false;
                saveExportDialog.Title = "Export As - Choose the file format.";

                if (saveExportDialog.ShowDialog() == DialogResult.OK)
                {
                    destinationFile = saveExportDialog.FileName;
                }
            }
            return destinationFile;
        }


        /// <summary>
        /// Reads xml/high-score file and exports to csv-file.
        /// </summary>
        /// <param name="xmlSourceFile">Full path to source file</param>
        /// <param name="csvDestinationFile">Full path to destination file</param>
        internal static void ToCSV(string xmlSourceFile, string csvDestinationFile)
        {
            // Both paths must be non-empty; the XML file is read before the CSV file is opened.
            if (string.IsNullOrEmpty(xmlSourceFile) || string.IsNullOrEmpty(csvDestinationFile))
            {
                throw new Exception("Could not export to csv file, due to filepath is null or empty");
            }

            DataSet ds = new DataSet();
            ds.ReadXml(xmlSourceFile);

            using (CsvFileWriter writer = new CsvFileWriter(csvDestinationFile))
            {
                CsvRow row = new CsvRow();
                row.Add(RESULT_HEADER_STR);
                writer.WriteRow(row);

                row = new CsvRow();
                row.Add(NAME_STR);
                row.Add(SCORE_STR);
                row.Add(DATE_STR);
                row.Add(TIME_STR);
                writer.WriteRow(row);

                // Only the first table of the DataSet is exported; an XML file that yields no
                // table throws here.
                for (int rowIndex = 0; rowIndex < ds.Tables[0].Rows.Count; rowIndex++)
                {
                    row = new CsvRow();

                    for (int columnIndex = 0; columnIndex < ds.Tables[0].Rows[rowIndex].ItemArray.Length; columnIndex++)
                    {
                        // Commas inside values become dots so that a value such as "3,5" does not
                        // split into two CSV fields.
                        row.Add(String.Format("{0}", ds.Tables[0].Rows[rowIndex].ItemArray[columnIndex].ToString().Replace(",", ".")));
                    }

                    writer.WriteRow(row);
                }
            }
        }

        /// <summary>
        /// Reads xml/high-score file and exports to excel-file (xls/xlsx)
        /// </summary>
        /// <param name="xmlSourceFile">Full path to source file</param>
        /// <param name="excelDestinationFile">Full path to destination file</param>
        internal static void ToExcel(string xmlSourceFile, string excelDestinationFile)
        {
            if (string.IsNullOrEmpty(xmlSourceFile) || string.IsNullOrEmpty(excelDestinationFile))
            {
                throw new Exception("Could not export to excel file, due to filepath is null or empty");
            }

            Microsoft.Office.Interop.Excel.Application oXL;
            Microsoft.Office.Interop.Excel.Workbook oWB = null;
            Microsoft.Office.Interop.Excel.Worksheet oSheet = null;
            Microsoft.Office.Interop.Excel.Range oRng = null;

            object misValue = System.Reflection.Missing.Value;
            System.Data.DataSet ds = new DataSet();

            // Starts an Excel instance; the finally below closes, quits and releases it also when a
            // step throws.
            oXL = new Microsoft.Office.Interop.Excel.Application();
            try
            {
                oWB = oXL.Workbooks.Add(misValue);
                oSheet = (Microsoft.Office.Interop.Excel.Worksheet)oWB.Worksheets[1];


                #region Read xml/high-score file and insert to excel-book
                using (System.Xml.XmlReader xmlfile = System.Xml.XmlReader.Create(xmlSourceFile, new XmlReaderSettings()))
                {
                    ds.ReadXml(xmlfile);
                }

                // ReadXml can produce no table, for example from an empty root element.
                if (ds.Tables.Count < 1)
                    throw new Exception("Could not read XML file to dataset in function: ToExcel()");

                int rowCount = ds.Tables[0].Rows.Count;
                int colCount = ds.Tables[0].Columns.Count;


                int row = 1;
                Color theColor = System.Drawing.Color.CornflowerBlue;


                #region Add header
                // Header information - always in first row
                row = 2;
                theColor = System.Drawing.Color.LightSteelBlue;

                // Header goes in row 2, below the title in row 1; Excel cells are 1-based, hence col +
                // 1.
                for (int col = 0; col < colCount; col++)
                {
                    // KEEP SWITCH ORDER - USED TO SET HEADER TO SPREADSHEET FORM!!!
                    switch (col)
                    {
                        case 0: oSheet.Cells[row, col + 1] = NAME_STR; break;
                        case 1: oSheet.Cells[row, col + 1] = SCORE_STR; break;
                        case 2: oSheet.Cells[row, col + 1] = DATE_STR; break;
                        case 3: oSheet.Cells[row, col + 1] = TIME_STR; break;
                        default: oSheet.Cells[row, col + 1] = DEFAULT_STR; break; // Other unused fields like: color, comment, image and video
                    }
                    SetCellsProperties(oSheet.get_Range(oSheet.Cells[row, col + 1], oSheet.Cells[row, col + 1]), theColor, 16);
                }
                #endregion


                #region Fill sheet with data
                // Fill sheet with data 
                row = 3; // 2 rows used for headers
                for (int i = 0; i < rowCount; i++)
                {
                    for (int j = 0; j < colCount; j++)
                    {
                        // Commas become dots so decimal values read the same as in the CSV export.
                        oSheet.Cells[i + row, j + 1] = ds.Tables[0].Rows[i].ItemArray[j].ToString().Replace(",", ".");

                        // Center cells text
                        oRng = oSheet.get_Range(oSheet.Cells[i + row, j + 1], oSheet.Cells[i + row, j + 1]);
                        oRng.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
                    }
                }
                #endregion

                // Last-thing (after fill sheet): resize columns to fit text, from the header row to the
                // last data row
                oRng = oSheet.get_Range(oSheet.Cells[2, 1], oSheet.Cells[rowCount + 2, colCount]);
                oRng.EntireColumn.AutoFit();

                #endregion

                // Header information - always in first row
                row = 1;
                theColor = System.Drawing.Color.Transparent;
                oSheet.Cells[row, 1] = RESULT_HEADER_STR;
                SetCellsProperties(oSheet.get_Range(oSheet.Cells[row, 1], oSheet.Cells[row, 1]), theColor, 20);


                #region Save workbook and clean up
                // Add missing value before save internals - using "Missing.Value".
                oWB.SaveAs(excelDestinationFile, Microsoft.Office.Interop.Excel.XlFileFormat.xlWorkbookNormal, misValue,
                    misValue, misValue, misValue, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange,
                    misValue, misValue, misValue, misValue, misValue);
            }
            finally
            {
                // Closing and quitting before releasing the COM references lets the Excel process
                // end. The workbook is closed without a further save: SaveAs wrote it, and after a
                // failure there is nothing to keep.
                if (oWB != null)
                {
                    oWB.Close(false, misValue, misValue);
                }
                oXL.Quit();

                releaseObject(oXL);
                releaseObject(oWB);
                releaseObject(oSheet);
                releaseObject(oRng);
            }
            #endregion
        }

        #region Support functions

        /// <summary>
        /// Release objects/namespaces used
        /// </summary>
        /// <param name="obj">Object used</param>
        private static void releaseObject(object obj)
        {
            try
            {
                if (obj != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
                    obj = null;
                }
            }
            catch
            {
                obj = null;
            }
            finally
            {
                // Forces collection so that released COM wrappers are finalised promptly.
                GC.Collect();
            }
        }

        /// <summary>
        /// Set font and alignment for a given range used in excel
        /// </summary>
        /// <param name="theRange">Excel range</param>
        /// <param name="backgroundColor">Background color of range</param>
        private static void SetCellsProperties(Microsoft.Office.Interop.Excel.Range theRange, System.Drawing.Color backgroundColor, int fontSize)
        {
            theRange.Font.Bold = true;
            theRange.Font.Size = fontSize;
            theRange.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignTop;
            theRange.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignLeft;
            // A transparent colour leaves the cell without a fill.
            if (backgroundColor.A != 0)
            {
                theRange.Interior.Color = System.Drawing.ColorTranslator.ToOle(backgroundColor);
            }
        }

        /// <summary>
        /// Check os exel.application namespaces (member of MS office)... Dynamicly shows files as excel (*.xls) if exists
        /// </summary>
        /// <returns></returns>
        private static string GetAvailableExtensions()
        {
            // CSV is always offered; the Excel entry is placed first only when Excel is
            // registered, so FilterIndex 1 then selects .xls.
            StringBuilder csvFilter = new StringBuilder("Comma Separated Values files (*.csv)|*.csv|All files (*.*)|*.*");
            try
            {
                // Returns null when no "Excel.Application" ProgID is registered on this machine.
                Type officeType = Type.GetTypeFromProgID("Excel.Application");
                if (null != officeType)
                {
                    csvFilter.Insert(0, "EXCEL files (*.xls)|*.xls|");
                }
            }
            catch (Exception e)
            {
                // Log to code log
                ManikinCommunicationWrapper.ExceptionTrace(e, -1);
            }
            return csvFilter.ToString();
        }

        #endregion 
    }
}
