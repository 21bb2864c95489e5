using Microsoft.Office.Interop.Word;

namespace OfficePrinter
{
	/// <summary>
	/// Prints Word documents to PDF through Word.
	/// </summary>
	public class OnDocOffice
	{
		public void PrintWordToPDF(string source, string target)
		{
			Application word = new Application();
			Document document = word.Documents.Open(source);
			document.ExportAsFixedFormat(target, WdExportFormat.wdExportFormatPDF);
			document.Close();
			word.Quit();
		}
	}
}
