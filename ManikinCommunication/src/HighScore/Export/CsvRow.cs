using System.Collections.Generic;


namespace ManikinCommunication.HighScore.Export
{
	/// <summary>
	/// Represents a List of strings for use with a CSV File.
	/// </summary>
	public class CsvRow : List<string>
	{
		/// <summary>
		/// Set by CsvFileWriter.WriteRow to the last line written.
		/// </summary>
		public string LineText { get; set; }
	}
}
