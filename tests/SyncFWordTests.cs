/*
 * Tests SyncFWord's filling of Word templates: bookmarks, ranges between two bookmarks, form
 * fields and $$ fields, macros that protect or mark a bookmark, a header logo and PDF output,
 * signature pictures fetched from the REST API with a key, and barcodes in the footers. Its
 * replace and find helpers are tested directly as well. Speichern and Brief convert between DocIO
 * documents and base64, so the results can be read with the Open XML helpers in Hilfe.
 */
using DOCGEN.Klassen;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Model;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;
using static DOCGEN.Tests.Hilfe;

namespace DOCGEN.Tests
{
  public class SyncFWordTests
  {
    private static string Speichern(Syncfusion.DocIO.DLS.WordDocument doc)
    {
      MemoryStream ms = new MemoryStream();
      // Always saves as docx, whatever format the document was loaded from.
      doc.Save(ms, FormatType.Docx);
      return Convert.ToBase64String(ms.ToArray());
    }

    private static Syncfusion.DocIO.DLS.WordDocument Brief()
    {
      // FormatType.Automatic lets DocIO detect the format from the bytes.
      return new Syncfusion.DocIO.DLS.WordDocument(new MemoryStream(Convert.FromBase64String(Vorlage("brief.docx"))), FormatType.Automatic);
    }

    [Fact]
    public void Generate_Word_fuellt_Textmarken_Bereiche_Formularfelder_und_Dollarfelder()
    {
      clsDocData d = Daten(Wert("TGEDKName", "", "", "Muster"), Wert("Anfang", "Ende", "", "neuer Text"), Wert("", "", "Feld1", "neu"), Wert("", "", "$$Betrag", "100"));
      string[] absaetze = Absaetze(new SyncFWord("", "").Generate_Word(Vorlage("brief.docx"), d));
      // The range value replaces only the text between the bookmarks Anfang and Ende: "A alter
      // Text E" becomes "Aneuer TextE".
      Assert.Equal(new[] { "Sehr geehrte Muster,", "Aneuer TextE", "Feld: neu", "Betrag 100 fällig" }, absaetze.Take(4));
    }

    [Fact]
    public void Generate_Word_schuetzt_und_setzt_Textmarke_der_Makros()
    {
      clsDocData d = Daten();
      d.DocMacros.Add(new clsDocMacro { Name = "DOKUMENTSCHUETZEN", BookMark = "Geschuetzt" });
      using (WordprocessingDocument doc = Word(new SyncFWord("", "").Generate_Word(Vorlage("brief.docx"), d)))
      {
        // The DOKUMENTSCHUETZEN macro turns on protection enforcement. Its bookmark must begin
        // right before the run "Sehr geehrte ".
        Assert.True(doc.MainDocumentPart.DocumentSettingsPart.Settings.GetFirstChild<DocumentProtection>().Enforcement);
        Assert.Equal("Sehr geehrte ", doc.MainDocumentPart.Document.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.BookmarkStart>().First(b => b.Name == "Geschuetzt").NextSibling().InnerText);
      }
      // With another macro name there is no protection, and the bookmark must close right after
      // the single element that follows its start.
      d.DocMacros[0].Name = "Markieren";
      using (WordprocessingDocument doc = Word(new SyncFWord("", "").Generate_Word(Vorlage("brief.docx"), d)))
      {
        DocumentFormat.OpenXml.Wordprocessing.BookmarkStart start = doc.MainDocumentPart.Document.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.BookmarkStart>().First(b => b.Name == "Geschuetzt");
        Assert.Equal(start.Id.Value, start.NextSibling().NextSibling<DocumentFormat.OpenXml.Wordprocessing.BookmarkEnd>().Id.Value);
      }
    }

    [Fact]
    public void Generate_Word_mit_Logo_gibt_PDF()
    {
      // Writes a blank picture at the fixed path that Generate_Word reads when PrintLogo is set.
      new Bitmap(20, 10).Save("E:\\Software-Projekte\\OnDoc\\Images\\quavarel_logo_4c_u.jpg", ImageFormat.Jpeg);
      clsDocData d = Daten(Wert("TGEDKName", "", "", "Muster"));
      d.PrintLogo = true;
      using (WordprocessingDocument doc = Word(new SyncFWord("", "").Generate_Word(Vorlage("brief.docx"), d)))
      {
        // Exactly one header part holding exactly one image.
        Assert.Single(doc.MainDocumentPart.HeaderParts.Single().ImageParts);
      }
      d.Result_as_PDF = "True";
      Assert.Contains("Sehr geehrte Muster,", PdfText(new SyncFWord("", "").Generate_Word(Vorlage("brief.docx"), d)));
    }

    [Fact]
    public void Faksimile_kommt_von_der_REST_API_nur_mit_gueltigem_Schluessel()
    {
      // Stores the picture as 7.png in the API's image folder, matching Unterschrift_Links = "7".
      File.WriteAllBytes(Path.Combine(Environment.GetEnvironmentVariable("DOCGEN_API_BILDER"), "7.png"), Convert.FromBase64String(Bild()));
      clsDocData d = Daten(Wert("TGEDKVornameNameLinksB99", "", "", "Hans Muster"));
      d.As_Faksimile = "True";
      d.Unterschrift_Links = "7";
      Assert.Equal(1, Bilder(new SyncFWord(RestUri, ApiKey).Generate_Word(Vorlage("brief.docx"), d), "Hans Muster"));
      // A wrong key yields no picture in the paragraph holding the name, and no exception.
      Assert.Equal(0, Bilder(new SyncFWord(RestUri, "falsch").Generate_Word(Vorlage("brief.docx"), d), "Hans Muster"));
    }

    [Fact]
    public void ReplaceBookmarkText_ersetzt_nur_in_der_Textmarke()
    {
      Syncfusion.DocIO.DLS.WordDocument doc = Brief();
      SyncFWord.ReplaceBookmarkText(ref doc, "Innen", "Haus", "Hof");
      // Only matches inside the bookmark Innen change: "Haus vor Haus im Haus Haus nach" becomes
      // "Haus vor Hof im Hof Haus nach".
      Assert.Contains("Haus vor Hof im Hof Haus nach", Absaetze(Speichern(doc)));
    }

    [Fact]
    public void Hilfen_finden_und_ersetzen_Text_und_Felder()
    {
      SyncFWord word = new SyncFWord("", "");
      // FindText ignores case but matches whole words only: "GEEHRTE" is found and "geehr" is not.
      Assert.True(word.FindText(Vorlage("brief.docx"), "GEEHRTE"));
      Assert.False(word.FindText(Vorlage("brief.docx"), "geehr"));
      Syncfusion.DocIO.DLS.WordDocument doc = Brief();
      word.Replace_Text(ref doc, "Haus", "Hof");
      // Replace_Text matches case, unlike FindText, so "Sehr" is left as it was.
      word.Replace_Text(ref doc, "sehr", "x");
      word.Replace_Fieldtext(ref doc, "Feld1", "neu");
      string[] absaetze = Absaetze(Speichern(doc));
      Assert.Contains("Hof vor Hof im Hof Hof nach", absaetze);
      Assert.Contains("Sehr geehrte ,", absaetze);
      Assert.Contains("Feld: neu", absaetze);
    }

    [Theory]
    [InlineData("0", "0000000000001234")]
    [InlineData("1", "Inhalt")]
    [InlineData("", "00000000012348")]
    public void Insert_Barcode_setzt_den_Code_jeder_Art_in_die_Fusszeilen(string art, string gelesen)
    {
      clsDocData d = Daten();
      d.barcode_type = art;
      d.barcode_content = "Inhalt";
      d.barcode_textposition = "Top";
      Syncfusion.DocIO.DLS.WordDocument doc = Brief();
      new SyncFWord("", "").Insert_Barcode(doc, d);
      // Four footers, each with one barcode that decodes to the same text.
      Assert.Equal(Enumerable.Repeat(gelesen, 4), Barcodes(Speichern(doc)));
    }
  }
}
