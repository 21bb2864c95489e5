/*
 * Runs DocGenerator_from_EDOKA end to end. Hilfe.Dokument stores a template and its value rows,
 * the generator reads them by document id into clsDocData, fills the template, and returns a
 * clsdok whose type letter, extension and content are checked. Word, Excel, PDF and an unknown
 * application are covered, as is the in-Office path that also writes the result into a directory,
 * and the reading of values and macros.
 */
using DOCGEN.Generator;
using Model;
using System;
using System.IO;
using System.Linq;
using Xunit;
using static DOCGEN.Tests.Hilfe;

namespace DOCGEN.Tests
{
  public class EdokaTests
  {
    /// <summary>
    /// Holds a bookmark value (TGEDKName), a form field value (Feld1) and a cell address (B1). The
    /// Word tests rely on the first two and the Excel test on B1.
    /// </summary>
    private static readonly clsDocValue[] Werte = { Wert("TGEDKName", "", "", "Muster"), Wert("", "", "Feld1", "neu"), Wert("", "", "B1", "Zelle") };

    [Fact]
    public void Generate_Doc_EDOKA_fuellt_Word_Vorlage()
    {
      clsDocData d = new clsDocData();
      clsdok dok = new DocGenerator_from_EDOKA(Conn).Generate_Doc_EDOKA(Dokument("brief.docx", "DOCX", "docx", Werte), ref d);
      Assert.Equal("D", dok.doktype);
      Assert.Equal("docx", dok.extension);
      // Werte has no range value, so the paragraph "A alter Text E" keeps its original text.
      Assert.Equal(new[] { "Sehr geehrte Muster,", "A alter Text E", "Feld: neu" }, Absaetze(dok.dokument).Take(3));
    }

    [Fact]
    public void Generate_Doc_EDOKA_fuellt_Word_Vorlage_in_Office()
    {
      // A fresh temporary directory per run, so the file check at the end can only find this run's
      // output.
      string tempdir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
      string id = Dokument("brief.docx", "DOCX", "docx", Werte.Concat(new[] { Wert("Anfang", "Ende", "", "neuer Text"), Wert("", "", "$$Betrag", "100") }).ToArray());
      clsDocData d = new clsDocData();
      clsdok dok = new DocGenerator_from_EDOKA(Conn, tempdir, "", "").Generate_Doc_EDOKA(id, ref d, true);
      Assert.Equal("D", dok.doktype);
      Assert.Equal(new[] { "Sehr geehrte Muster,", "Aneuer TextE", "Feld: neu", "Betrag 100 fällig" }, Absaetze(dok.dokument).Take(4));
      // The returned content must equal the file written as the document id plus .docx in that
      // directory.
      Assert.Equal(dok.dokument, Convert.ToBase64String(File.ReadAllBytes(Path.Combine(tempdir, id + ".docx"))));
    }

    [Fact]
    public void Generate_Doc_EDOKA_Excel_PDF_und_unbekannte_Vorlagen()
    {
      clsDocData d = new clsDocData();
      DocGenerator_from_EDOKA generator = new DocGenerator_from_EDOKA(Conn, "", "");
      clsdok excel = generator.Generate_Doc_EDOKA(Dokument("tabelle.xlsx", "XLSX", "xlsx", Werte), ref d);
      Assert.Equal("X", excel.doktype);
      Assert.Equal("Zelle", Zelle(excel.dokument, "Daten", "B1"));
      clsdok pdf = generator.Generate_Doc_EDOKA(Dokument("brief.docx", "PDF", "pdf"), ref d);
      // A PDF template comes back byte for byte with an empty doktype.
      Assert.Equal(Vorlage("brief.docx"), pdf.dokument);
      Assert.Equal("", pdf.doktype);
      clsdok unbekannt = generator.Generate_Doc_EDOKA(Dokument("brief.docx", "MSG", "msg"), ref d);
      // An unknown application gives empty content, type and extension.
      Assert.Equal(new[] { "", "", "" }, new[] { unbekannt.dokument, unbekannt.doktype, unbekannt.extension });
    }

    [Fact]
    public void generate_docdata_liest_Werte_und_Makros_in_ihrer_Reihenfolge()
    {
      string id = Dokument("brief.docx", "DOCX", "docx", Werte);
      // The macros are inserted out of order and padded with spaces. The expected result shows
      // they come back ordered by the last column and with names and bookmarks trimmed.
      Sql("insert into dokument_makro values (@p0, ' Zweites ', 'B2', 2), (@p0, 'Erstes', ' B1 ', 1)", id);
      clsDocData d = new clsDocData();
      new DocGenerator_from_EDOKA(Conn).generate_docdata(id, ref d);
      Assert.Equal(new[] { "TGEDKName=Muster", "Feld1=neu", "B1=Zelle" }, d.DocValues.Select(v => v.TMBeginn + v.FieldName + "=" + v.Value));
      Assert.Equal(new[] { "Erstes/B1", "Zweites/B2" }, d.DocMacros.Select(m => m.Name + "/" + m.BookMark));
    }
  }
}
