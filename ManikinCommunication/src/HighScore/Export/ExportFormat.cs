/*
 * Names two export formats, CSV (value 0) and XLS (value 1).
 */
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;

namespace ManikinCommunication.HighScore.Export
{
    public enum ExportFormat
    {
        CSV,
        XLS
    }
}
