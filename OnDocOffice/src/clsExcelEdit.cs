/*
 * Opens a file in a visible Excel instance started through COM interop, and keeps a connection
 * string and document id alongside the path. Edit_Document starts Excel, opens the workbook, shows
 * it, checks once whether it is still open, then drops both references.
 */
using System;
using Microsoft.Office.Interop.Excel;
using OnDocOffice;
namespace OnDocOffice
{
	public class clsExcelEdit
	{
		public Application excel;

		public string connectstring { get; set; }

		public string filename { get; set; }

		public string dokumentid { get; set; }

		private Workbook workBook;

		public clsExcelEdit(string connectstring, string filename, string dokumentid)
		{
			this.connectstring = connectstring;
			this.filename = filename;
			this.dokumentid = dokumentid;
		}

		public bool Start_Application()
		{
			try
			{
				// Any failure creating the COM instance is returned as false rather than thrown.
				excel = new Application();
				return true;
			}
			catch
			{
				return false;
			}
		}

		public void Edit_Document()
		{
			if (!Start_Application())
			{
				throw new InvalidOperationException("Excel konnte nicht gestartet werden.");
			}
			// Type.Missing leaves every optional Open parameter at Excel's default.
			workBook = excel.Workbooks.Open(filename, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
			excel.Visible = true;
			IsDocumentClosed(excel, workBook);
			workBook = null;
			excel = null;
		}

		public void Control_Word(string dokumentid, string filename, string application)
		{
		}

		private static bool IsDocumentClosed(Application excelApp, Workbook workBook)
		{
			foreach (Workbook workbook in excelApp.Workbooks)
			{
				// Matches on the full path, so a file with the same name in another folder does
				// not count.
				if (workbook.FullName == workBook.FullName)
				{
					return false;
				}
			}
			return true;
		}

		public void run_macros()
		{
		}
	}
}
