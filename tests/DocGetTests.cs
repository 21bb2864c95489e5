/*
 * Exercises DocGet against the database and the files under Vorlagen: detecting a document's type
 * from a path or from base64 content, fetching stored documents with their type, converting Word
 * and Excel to PDF, building a final PDF from pdf_parameter rows, and writing parts of a document
 * as RTF. Each test seeds its own rows through the Hilfe helpers and then reads the result back as
 * text. Pdf() supplies a real PDF by converting the letter template, so no PDF file has to be kept
 * with the templates.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using System;
using System.Data.SqlClient;
using System.IO;
using Xunit;
using static DOCGEN.Tests.Hilfe;

namespace DOCGEN.Tests
{
  public class DocGetTests
  {
    /// <summary>
    /// xUnit creates a new class instance for every test, so each test gets its own DocGet built
    /// only from the shared connection string.
    /// </summary>
    private readonly DocGet get = new DocGet(Conn);

    /// <summary>
    /// Converts brief.docx and returns the PDF as base64. Several tests use it as a known PDF
    /// sample.
    /// </summary>
    private string Pdf()
    {
      return get.Convert_Word_To_PDF(Vorlage("brief.docx"));
    }

    [Fact]
    public void test_filetype_erkennt_Word_Excel_PDF_und_sonst_nichts()
    {
      // test_filetype takes a path, so the PDF and a plain text file are written to disk first.
      // The text file is expected to give the empty type.
      File.WriteAllBytes("datei.pdf", Convert.FromBase64String(Pdf()));
      File.WriteAllText("datei.txt", "nur Text");
      Assert.Equal(new[] { "Word", "Excel", "PDF", "" }, new[] { get.test_filetype("Vorlagen/brief.docx"), get.test_filetype("Vorlagen/tabelle.xlsx"), get.test_filetype("datei.pdf"), get.test_filetype("datei.txt") });
    }

    [Fact]
    public void Get_FileType_gibt_die_Dokumenttypen()
    {
      // Checks the same kinds of content as the path test, but from base64. The results are
      // one-letter codes, with empty for content that is none of the three; the last payload is
      // expected to give empty.
      Assert.Equal(new[] { "D", "X", "P", "" }, new[] { get.Get_FileType(Vorlage("brief.docx")), get.Get_FileType(Vorlage("tabelle.xlsx")), get.Get_FileType(Pdf()), get.Get_FileType("bnVyIFRleHQ=") });
    }

    [Fact]
    public void get_word_vorlage_behaelt_das_Format()
    {
      // The template is stored with application DOTX, and the result must still open as a Word
      // template rather than as an ordinary document.
      using (WordprocessingDocument vorlage = Word(get.get_word_vorlage(Vorlage_speichern("brief.dotx", "DOTX", "dotx"))))
      {
        Assert.Equal(WordprocessingDocumentType.Template, vorlage.DocumentType);
      }
    }

    [Fact]
    public void GetDoc_nimmt_den_Typ_aus_der_Datenbank_sonst_aus_dem_Inhalt()
    {
      // The content is Word in both cases. A stored doktype of X wins, and only a null doktype
      // makes GetDoc derive D from the content.
      Assert.Equal("X", get.GetDoc(Gespeichert(Vorlage("brief.docx"), "X")).doktype);
      Assert.Equal("D", get.GetDoc(Gespeichert(Vorlage("brief.docx"), null)).doktype);
    }

    [Fact]
    public void GetDocAsPDF_wandelt_Word_und_Excel_und_laesst_PDF()
    {
      // Word and Excel are converted, and the Excel placeholder {Kunde} stays unfilled in the PDF.
      // A stored PDF must come back unchanged, which is checked by comparing the base64 strings.
      Assert.Contains("Zweiter Teil", PdfText(get.GetDocAsPDF(Gespeichert(Vorlage("brief.docx"), null)).dokument));
      Assert.Contains("Kunde {Kunde}", PdfText(get.GetDocAsPDF(Gespeichert(Vorlage("tabelle.xlsx"), "X")).dokument));
      string pdf = Pdf();
      Assert.Equal(pdf, get.GetDocAsPDF(Gespeichert(pdf, "P")).dokument);
    }

    [Fact]
    public void GetDocAsFinalPDF_ersetzt_teilt_und_kopiert()
    {
      string id = Gespeichert(Vorlage("brief.docx"), "D");
      // The expected pages trace these rows. Row 1 turns 'Sehr' into 'Liebe'. Row 4 then turns
      // 'Liebe' into 'Hallo' on the second page only. Row 3 turns 'Zweiter' into 'Kopie' on the
      // third page. Row 2, with funktion 2, goes with the split named in the test.
      Sql("insert into pdf_parameter (dokumentid, sort, funktion, officeelementtype, officeelementinhaltalt, officeelementinhaltneu, kopienummer, dokumentteil) values "
        + "(@p0, 1, 1, 4, 'Sehr', 'Liebe', 0, 0), (@p0, 2, 2, 0, '', '0', 1, 1), (@p0, 3, 3, 4, 'Zweiter', 'Kopie', 2, 2), (@p0, 4, 3, 4, 'Liebe', 'Hallo', 1, 1)", id);
      // The file is deleted first, so the last assertion proves that the method leaves no such
      // file behind.
      File.Delete("h:\\tssettings\\edoka\\test.pdf");
      // PdfText joins pages with newlines, so each array entry is one page.
      string[] seiten = PdfText(get.GetDocAsFinalPDF(id).dokument).Split('\n');
      Assert.Equal(3, seiten.Length);
      Assert.StartsWith("Liebe geehrte", seiten[0]);
      Assert.StartsWith("Hallo geehrte", seiten[1]);
      Assert.Equal("Kopie Teil", seiten[2]);
      Assert.False(File.Exists("h:\\tssettings\\edoka\\test.pdf"));
    }

    [Fact]
    public void GetDocAsFinalPDF_ohne_Teilung_wandelt_das_ganze_Dokument()
    {
      string id = Gespeichert(Vorlage("brief.docx"), "D");
      // With only a replace row and no split row, the whole letter becomes one PDF, and its last
      // page still reads "Zweiter Teil".
      Sql("insert into pdf_parameter (dokumentid, sort, funktion, officeelementtype, officeelementinhaltalt, officeelementinhaltneu, kopienummer, dokumentteil) values (@p0, 1, 1, 4, 'Sehr', 'Liebe', 0, 0)", id);
      string pdf = PdfText(get.GetDocAsFinalPDF(id).dokument);
      Assert.StartsWith("Liebe geehrte", pdf);
      Assert.EndsWith("\nZweiter Teil", pdf);
    }

    [Fact]
    public void Konvertierung_nach_PDF_und_Excel_Fehler_gibt_leer()
    {
      Assert.Contains("Haus vor Haus im Haus Haus nach", PdfText(Pdf()));
      Assert.Contains("Wert 42", PdfText(get.Convert_Excel_To_PDF(Vorlage("tabelle.xlsx"))));
      // Handing a Word document to the Excel converter gives an empty string, not an exception.
      Assert.Equal("", get.Convert_Excel_To_PDF(Vorlage("brief.docx")));
    }

    [Fact]
    public void ConvertFileToBase64_gibt_die_Bytes()
    {
      // The file is read by path and must match Vorlage's base64 of the same file exactly.
      Assert.Equal(Vorlage("brief.docx"), get.ConvertFileToBase64("Vorlagen/brief.docx"));
    }

    [Fact]
    public void Print_Doc_schreibt_Abschnitt_und_Rest_als_RTF()
    {
      // The output files are removed first, so the reads below see only what Print_Doc wrote.
      File.Delete("x:\\T1.dotm");
      File.Delete("x:\\T2.dotm");
      get.Print_Doc(Vorlage("brief.docx"));
      // T1 holds the first section as RTF and must not contain the second part. T2 holds the rest
      // as one exact RTF paragraph.
      Assert.Contains("Sehr geehrte ,\\par", File.ReadAllText("x:\\T1.dotm"));
      Assert.DoesNotContain("Zweiter", File.ReadAllText("x:\\T1.dotm"));
      Assert.Equal("{\\rtf1\\ansi Zweiter Teil\\par\r\n}", File.ReadAllText("x:\\T2.dotm"));
    }

    [Fact]
    public void Fehlerhafte_Abfrage_wirft_SqlException_mit_der_Meldung()
    {
      // The Sql helper does not catch errors, so the SqlException reaches the test with the server
      // message naming the missing table.
      Assert.Contains("gibtsnicht", Assert.Throws<SqlException>(() => Sql("select * from gibtsnicht")).Message);
    }
  }
}
