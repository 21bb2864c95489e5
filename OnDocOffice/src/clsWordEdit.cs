using System;
using System.IO;
using Microsoft.Office.Interop.Word;
using Model;

namespace OnDocOffice
{
	/// <summary>
	/// Generates a document from its template in Word itself instead of the Syncfusion library.
	/// </summary>
	public class clsWordEdit
	{
		public Application word;

		public string connectstring { get; set; }

		public string filename { get; set; }

		public string dokumentid { get; set; }

		public clsWordEdit(string connectstring, string filename, string dokumentid)
		{
			this.connectstring = connectstring;
			this.filename = filename;
			this.dokumentid = dokumentid;
		}

		/// <summary>
		/// Writes the template to tempdir as dokumentid.extension, has Word fill DocValues as
		/// SyncFWord.Generate_Word does: a value with only TMBeginn fills that bookmark, one with TMBeginn
		/// and TMEnd replaces what lies between the two bookmarks, a FieldName starting with "$$" is
		/// replaced as case-sensitive, whole-word text in the whole document, and form fields (FieldName)
		/// get their value. Then DocMacros run in order, and the document is saved, closed and returned
		/// as Base64.
		/// </summary>
		public string Generate_Word_in_Office(ref clsDocData docdata, ref clsdok dok, string vorlage, string connectionstring, string tempdir, string dokumentid, string type, string extension)
		{
			filename = Path.Combine(tempdir, dokumentid + "." + extension);
			File.WriteAllBytes(filename, Convert.FromBase64String(vorlage));
			word = new Application();
			Document document = word.Documents.Open(filename);
			foreach (clsDocValue docValue in docdata.DocValues)
			{
				if (docValue.TMBeginn != "" && docValue.TMEnd == "" && document.Bookmarks.Exists(docValue.TMBeginn))
				{
					document.Bookmarks[docValue.TMBeginn].Range.Text = docValue.Value;
				}
				if (docValue.TMBeginn != "" && docValue.TMEnd != "" && document.Bookmarks.Exists(docValue.TMBeginn) && document.Bookmarks.Exists(docValue.TMEnd))
				{
					document.Range(document.Bookmarks[docValue.TMBeginn].Range.End, document.Bookmarks[docValue.TMEnd].Range.Start).Text = docValue.Value;
				}
				if (docValue.FieldName.StartsWith("$$", StringComparison.Ordinal))
				{
					document.Content.Find.Execute(FindText: docValue.FieldName, MatchCase: true, MatchWholeWord: true, ReplaceWith: docValue.Value, Replace: WdReplace.wdReplaceAll);
				}
				foreach (FormField formField in document.FormFields)
				{
					if (docValue.FieldName != "" && formField.Name == docValue.FieldName)
					{
						formField.Result = docValue.Value;
					}
				}
			}
			foreach (clsDocMacro macro in docdata.DocMacros)
			{
				word.Run(macro.Name);
			}
			document.Save();
			document.Close();
			word.Quit();
			word = null;
			return Convert.ToBase64String(File.ReadAllBytes(filename));
		}
	}
}
