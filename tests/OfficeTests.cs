/*
 * Covers the Office helpers. SyncFExcel fills cells by address or defined name on every sheet and
 * can return a PDF, and Excel_Reader reads listed cells into a DataTable. create_nativ writes a
 * custom property and replaces its placeholder in Word, Excel and PowerPoint files. print writes a
 * PDF next to a fixed file, and clsExcelEdit opens only workbooks that exist.
 */
using DOCGEN.Klassen;
using OnDocOffice;
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static DOCGEN.Tests.Hilfe;

namespace DOCGEN.Tests
{
  public class OfficeTests
  {
    [Fact]
    public void Generate_Excel_fuellt_Adressen_und_Namen_auf_jedem_Blatt()
    {
      string excel = new SyncFExcel().Generate_Excel(Vorlage("tabelle.xlsx"), Daten(Wert("", "", "B1", "Muster"), Wert("", "", "Betrag", "99"), Wert("", "", "Unbekannt", "x")));
      // B1 is filled on both sheets, the name Betrag resolves to B2 on Daten, and the unknown name
      // is ignored without an error.
      Assert.Equal(new[] { "Muster", "99", "Muster" }, new[] { Zelle(excel, "Daten", "B1"), Zelle(excel, "Daten", "B2"), Zelle(excel, "Zweites", "B1") });
    }

    [Fact]
    public void Generate_Excel_gibt_PDF()
    {
      Model.clsDocData d = Daten(Wert("", "", "B1", "Muster"));
      d.Result_as_PDF = "True";
      Assert.StartsWith("Name Muster", PdfText(new SyncFExcel().Generate_Excel(Vorlage("tabelle.xlsx"), d)));
    }

    [Fact]
    public void get_valus_from_excel_liest_die_Zellen()
    {
      DataTable dt = new DataTable();
      dt.Columns.AddRange(new[] { "sheets", "rowindex", "columnindex", "value" }.Select(c => new DataColumn(c)).ToArray());
      // Each row names a sheet index, row and column as strings, and get_valus_from_excel fills
      // the value column. Here they give "42" from the first row and "zwei" from the second.
      dt.Rows.Add("0", "4", "2", "");
      dt.Rows.Add("1", "1", "1", "");
      new Excel_Reader().get_valus_from_excel(ref dt, Vorlage("tabelle.xlsx"));
      Assert.Equal(new[] { "42", "zwei" }, dt.Rows.Cast<DataRow>().Select(r => r["value"]));
    }

    [Fact]
    public void create_nativ_schreibt_Eigenschaft_und_ersetzt_Platzhalter()
    {
      new SyncFWord("", "").create_nativ("Kunde", "Meier", "", "Vorlagen/brief.docx", "nativ.docx");
      new SyncFExcel().create_nativ("Kunde", "Meier", "", "Vorlagen/tabelle.xlsx", "nativ.xlsx");
      new SyncFPowerPoint().create_nativ("Kunde", "Meier", "", "Vorlagen/folien.pptx", "nativ.pptx");
      foreach (string datei in new[] { "nativ.docx", "nativ.xlsx", "nativ.pptx" })
      {
        using (ZipArchive zip = ZipFile.OpenRead(datei))
        {
          // Reads every zip entry as text, so the property and the body can be checked without
          // knowing part names.
          string inhalt = string.Concat(zip.Entries.Select(e => new StreamReader(e.Open()).ReadToEnd()));
          Assert.Matches("name=\"Kunde\"><vt:lpwstr[^>]*>Meier<", inhalt);
          // Tags are stripped, so text split across XML runs reads as one string.
          string text = Regex.Replace(inhalt, "<[^>]+>", "");
          Assert.Matches("Kunde:? Meier", text);
          Assert.DoesNotContain("{Kunde}", text);
          Assert.DoesNotContain("leer", text);
        }
      }
      // Runs again on a file that already has the property, and the value must be overwritten with
      // Schmid.
      new SyncFPowerPoint().create_nativ("Kunde", "Schmid", "", "nativ.pptx", "nativ2.pptx");
      using (ZipArchive zip = ZipFile.OpenRead("nativ2.pptx"))
      {
        Assert.Matches("name=\"Kunde\"><vt:lpwstr[^>]*>Schmid<", string.Concat(zip.Entries.Select(e => new StreamReader(e.Open()).ReadToEnd())));
      }
    }

    [Fact]
    public void printWord_schreibt_das_PDF()
    {
      // print works on this fixed path, so the letter is copied there first, overwriting any
      // earlier copy.
      File.Copy("Vorlagen/brief.docx", "X:\\docdemo\\0FNH8OFO.docx", true);
      Assert.True(new print().printWord());
      // The PDF is expected at the same path with .pdf appended.
      Assert.Contains("Sehr geehrte ,", PdfText(Convert.ToBase64String(File.ReadAllBytes("X:\\docdemo\\0FNH8OFO.docx.pdf"))));
    }

    [Fact]
    public void Edit_Document_oeffnet_nur_vorhandene_Mappen()
    {
      new clsExcelEdit(Conn, Path.GetFullPath("Vorlagen/tabelle.xlsx"), "1").Edit_Document();
      // An existing workbook opens without an error, and a missing one raises
      // FileNotFoundException.
      Assert.Throws<FileNotFoundException>(() => new clsExcelEdit(Conn, "fehlt.xlsx", "1").Edit_Document());
    }
  }
}
