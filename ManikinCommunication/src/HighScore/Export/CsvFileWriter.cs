using System;
using System.IO;
using System.Text;


namespace ManikinCommunication.HighScore.Export
{
	/// <summary>
	/// Represents a writer that can write a sequential series of CSV rows to a System.IO.Stream 
	/// </summary>
	public class CsvFileWriter : StreamWriter
	{
		//----------------------------------------------------
		/// <summary>
		/// Contructor of CsvFileWriter
		/// </summary>
		public CsvFileWriter(Stream stream)
			: base(stream)
		{
		}

		/// <summary>
		/// Contructor of CsvFileWriter
		/// </summary>
		public CsvFileWriter(string filename)
			: base(filename)
		{
		}

		/// <summary>
		/// Writes a single row to a CSV file.
		/// </summary>
		/// <param name="row">The row to be written</param>
		public void WriteRow(CsvRow row)
		{
			StringBuilder builder = new StringBuilder();
			bool firstColumn = true;
			foreach (string value in row)
			{
				// Add separator if this isn't the first value
				if (!firstColumn)
				{
					// Each separator is a comma followed by a tab, so "a" and "b" give "a,\tb".
					builder.Append(',');
					builder.Append('\t');
				}
				// Implement special handling for values that contain comma or quote
				// Enclose in quotes and double up any double quotes
				if (value.IndexOfAny(new char[] { '"', ',' }) != -1)
				{
					builder.AppendFormat("\"{0}\"", value.Replace("\"", "\"\""));
				}
				else
				{
					builder.Append(value);
				}
				firstColumn = false;
			}
			// The finished line is kept on the row so callers can read back exactly what was
			// written.
			row.LineText = builder.ToString();
			WriteLine(row.LineText);
		}
	}
}
