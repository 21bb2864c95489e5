/*
 * Shared helpers for all test classes: connection settings read from environment variables,
 * writing template and document rows through DB and DocGen, and decoding results from Word, Excel
 * and PDF content. Documents move as base64 strings throughout, the same form the code under test
 * takes and returns. A test seeds rows here, calls the code under test, and then reads paragraphs,
 * cells, pictures, barcodes or PDF text back through these helpers.
 */
using Database;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using Xunit;
using ZXing;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DOCGEN.Tests
{
  /// <summary>
  /// The stand-ins that stubs/run.sh starts, the templates under Vorlagen/, and reading results.
  /// </summary>
  public static class Hilfe
  {
    public static readonly string Conn = "Data Source=127.0.0.1," + Environment.GetEnvironmentVariable("DOCGEN_SQL_PORT") + ";User ID=sa;Password=sa;Encrypt=false";
    public static readonly string RestUri = "http://127.0.0.1:" + Environment.GetEnvironmentVariable("DOCGEN_API_PORT") + "/";
    public static readonly string ApiKey = Environment.GetEnvironmentVariable("DOCGEN_API_KEY");
    /// <summary>
    /// The last template number handed out, shared by every test in the process.
    /// </summary>
    private static int vorlagenr;

    public static string Vorlage(string name)
    {
      // The path is relative to the working directory, so tests expect a Vorlagen folder next to
      // the test binaries.
      return Convert.ToBase64String(File.ReadAllBytes(Path.Combine("Vorlagen", name)));
    }

    /// <summary>
    /// Returns the first result table, or null when the statement returns no result set, as with
    /// insert and update.
    /// </summary>
    public static DataTable Sql(string sql, params object[] werte)
    {
      DB db = new DB(Conn);
      // Values bind by position to @p0, @p1 and so on, and null is sent as DBNull.
      db.Get_Tabledata(sql, false, true, werte.Select((w, i) => new SqlParameter("@p" + i, w ?? DBNull.Value)).ToList());
      return db.dsdaten.Tables.Count > 0 ? db.dsdaten.Tables[0] : null;
    }

    public static int Vorlage_speichern(string datei, string applikation, string extension)
    {
      // Interlocked.Increment gives each call a distinct number, starting at 1.
      int nr = Interlocked.Increment(ref vorlagenr);
      // The SQL decode turns the base64 text back into bytes, so the row stores the file itself.
      Sql("insert into office_vorlage_datei values (@p0, decode(@p1, 'base64'), @p2, @p3)", nr, Vorlage(datei), applikation, extension);
      return nr;
    }

    /// <summary>
    /// A new document row whose template is the given file, with the given values.
    /// </summary>
    public static string Dokument(string datei, string applikation, string extension, params clsDocValue[] werte)
    {
      int nr = Vorlage_speichern(datei, applikation, extension);
      // GenDocID creates the document row for the new template number and returns the id that the
      // generator later looks up.
      string id = new DocGen(Conn).GenDocID(new clsDocData { UseEDOKA_Values = "true", VorlageNr = nr.ToString(), PartnerNr = "4711", Ersteller = "test" });
      foreach (clsDocValue w in werte)
      {
        // Writes one dokumentwert row per value, in the order given.
        Sql("insert into dokumentwert values (@p0, @p1, @p2, @p3, @p4)", id, w.TMBeginn, w.TMEnd, w.FieldName, w.Value);
      }
      return id;
    }

    /// <summary>
    /// A stored document with its content and type.
    /// </summary>
    public static string Gespeichert(string base64, string doktype)
    {
      // No VorlageNr is set. Content and type are written straight into the created row by the
      // update below, and null leaves doktype empty.
      string id = new DocGen(Conn).GenDocID(new clsDocData { UseEDOKA_Values = "true", PartnerNr = "4711", Ersteller = "test" });
      Sql("update dokument set dokument = decode(@p0, 'base64'), doktype = @p1 where dokumentid = @p2", base64, doktype, id);
      return id;
    }

    public static clsDocData Daten(params clsDocValue[] werte)
    {
      // Uses a fixed document id, which the barcode tests read back. The macro list starts empty
      // so tests can add macros.
      return new clsDocData { Dokumentid = "DOCGEN0000000000001234", DocValues = werte.ToList(), DocMacros = new List<clsDocMacro>() };
    }

    public static clsDocValue Wert(string tmbeginn, string tmend, string feldname, string value)
    {
      return new clsDocValue { TMBeginn = tmbeginn, TMEnd = tmend, FieldName = feldname, Value = value };
    }

    public static string Bild()
    {
      MemoryStream png = new MemoryStream();
      // A blank 20 by 10 bitmap saved as PNG, used as a signature picture.
      new Bitmap(20, 10).Save(png, ImageFormat.Png);
      return Convert.ToBase64String(png.ToArray());
    }

    public static WordprocessingDocument Word(string base64)
    {
      // The document is opened read-only over an in-memory copy of the bytes.
      return WordprocessingDocument.Open(new MemoryStream(Convert.FromBase64String(base64)), false);
    }

    public static string[] Absaetze(string base64)
    {
      using (WordprocessingDocument doc = Word(base64))
      {
        // Joins the Text elements of each paragraph in body order, so empty paragraphs give empty
        // strings and indexes match the template's paragraphs.
        return doc.MainDocumentPart.Document.Body.Descendants<Paragraph>().Select(p => string.Concat(p.Descendants<Text>().Select(t => t.Text))).ToArray();
      }
    }

    public static string Zelle(string base64, string blatt, string adresse)
    {
      using (ClosedXML.Excel.XLWorkbook book = new ClosedXML.Excel.XLWorkbook(new MemoryStream(Convert.FromBase64String(base64))))
      {
        // GetFormattedString returns the cell as displayed, so numbers compare as strings such as
        // "99".
        return book.Worksheet(blatt).Cell(adresse).GetFormattedString();
      }
    }

    /// <summary>
    /// The pictures in the paragraphs that hold the text.
    /// </summary>
    public static int Bilder(string base64, string text)
    {
      using (WordprocessingDocument doc = Word(base64))
      {
        // Counts Drawing elements only in paragraphs whose text contains the given text, across
        // all matches.
        return doc.MainDocumentPart.Document.Body.Descendants<Paragraph>().Where(p => p.InnerText.Contains(text)).Sum(p => p.Descendants<Drawing>().Count());
      }
    }

    /// <summary>
    /// What ZXing.Net reads from the pictures in the footers.
    /// </summary>
    public static string[] Barcodes(string base64)
    {
      using (WordprocessingDocument doc = Word(base64))
      {
        // Each footer image is decoded on its own. An unreadable image gives null, so a failure
        // shows up as a null entry rather than a shorter array.
        return doc.MainDocumentPart.FooterParts.SelectMany(f => f.ImageParts).Select(i => new BarcodeReader { Options = { TryHarder = true } }.Decode(new Bitmap(i.GetStream()))?.Text).ToArray();
      }
    }

    public static string PdfText(string base64)
    {
      using (UglyToad.PdfPig.PdfDocument pdf = UglyToad.PdfPig.PdfDocument.Open(Convert.FromBase64String(base64)))
      {
        // Words on a page are joined by single spaces and pages by newlines, so line breaks within
        // a page are lost.
        return string.Join("\n", pdf.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))));
      }
    }
  }
}
