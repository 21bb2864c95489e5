/*
 * Loads stored documents, detects their format and turns Word and Excel content into Base64 PDF.
 * GetDoc reads a document as Base64 through DB and, if no type is stored, detects one by trying
 * Word, then Excel, then PDF parsing in that order. GetDocAsPDF dispatches on the first letter of
 * the type. GetDocAsFinalPDF first loads the ordered PDF parameter rows for the ID.
 * Convert_Word_To_PDF uses those rows to replace text, split the document and merge numbered
 * copies into one PDF.
 */
using Newtonsoft.Json;
using System.IO;
using Syncfusion.DocIO;
using Helper;
using System;
using Syncfusion.DocIO.DLS;
using Syncfusion.ExcelToPdfConverter;
using Syncfusion.XlsIO;
using Syncfusion.DocToPDFConverter;
using Database;
using Model;
using System.Data;
using System.Linq;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Parsing;

namespace DOCGEN
{
  public class DocGet
  {
    private string connectionstring = "";
    private string URI = "https://localhost:44334/";

    public DocGet(string Connectionstring)
    {
      this.connectionstring = Connectionstring;
      Lic();
    }
    public void Lic()
    {
      Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
    }

    /// <summary>
    /// Reads a file and reports "Word", "Excel" or "PDF", or "" when no parser accepts it. Two
    /// streams are built so that the Excel check starts at position 0 whatever the Word attempt
    /// read.
    /// </summary>
    public string test_filetype(string filename)
    {
      string tmp = ConvertFileToBase64(filename);
      MemoryStream ms = new MemoryStream(Convert.FromBase64String(tmp));
      MemoryStream ms2 = new MemoryStream(Convert.FromBase64String(tmp));
      try
      {
        // Word is tried first, so data that several parsers accept is reported as Word.
        if (Is_WordDocument(ms))
        {
          return "Word";
        }
        else if (Is_ExcelDocument(ms2))
        {
          return "Excel";

        }
        else if (Is_PDFDocument(tmp))
        {
          return "PDF";
        }
      }
      catch { return ""; }
      finally { ms.Dispose(); ms2.Dispose(); }
      return "";
    }

    /// <summary>
    /// Fetches template row office_vorlage_dateinr = vorlagenr as Base64 and saves it again in its
    /// detected format. If no row matches, Rows[0] throws.
    /// </summary>
    public string get_word_vorlage(int vorlagenr)
    {
      DB db = new DB(connectionstring);
      string sql = "Select dbo.BinaryToBase64(vorlage) as Data from office_vorlage_datei where office_vorlage_dateinr=" + vorlagenr.ToString();
      db.Get_Tabledata(sql);
      MemoryStream s1 = new MemoryStream(EncodeExtensions.DecodeBase642ByteArray(db.dsdaten.Tables[0].Rows[0][0].ToString()));
      WordDocument wordDocument = new WordDocument(s1, FormatType.Automatic);
      FormatType ft = wordDocument.ActualFormatType;

      MemoryStream strout = new MemoryStream();
      // Only a format whose name reads "DOTMXXX" in upper case is saved as Word2013; every other
      // detected format is written back unchanged.
      if (ft.ToString().ToUpper() == "DOTMXXX")
      {
        wordDocument.Save(strout, FormatType.Word2013);
      }
      else
      {
        wordDocument.Save(strout, ft);
      }
      wordDocument.Close();
      wordDocument.Dispose();
      byte[] doc = strout.ToArray();
      s1.Close();
      s1.Dispose();
      return Convert.ToBase64String(doc);
    }

    /// <summary>
    /// Same order and rules as test_filetype, but returns the one-letter codes "D", "X" or "P" that
    /// the library stores as doktype, or "" if the data cannot be read.
    /// </summary>
    public string Get_FileType(string b64)
    {
      // The Base64 decoding happens before the try, so invalid Base64 throws to the caller instead
      // of returning "".
      MemoryStream ms = new MemoryStream(Convert.FromBase64String(b64));
      MemoryStream ms2 = new MemoryStream(Convert.FromBase64String(b64));
      try
      {
        if (Is_WordDocument(ms))
        {
          return "D";
        }
        else if (Is_ExcelDocument(ms2))
        {
          return "X";

        }
        else if (Is_PDFDocument(b64))
        {
          return "P";
        }
      }
      catch { return ""; }
      finally { ms.Dispose(); ms2.Dispose(); }
      return "";
    }
    public clsdok GetDocAsFinalPDF(string DocID)
    {
      DB db = new DB(connectionstring);
      // Single quotes in the ID are doubled so it stays one SQL string literal, and a null ID
      // becomes "". Ordering by sort fixes the order in which Convert_Word_To_PDF applies
      // replacements and fills copies.
      db.Get_Tabledata("select * from Relaunch_View_PDF_Parameter where dokumentid='" + (DocID ?? "").Replace("'", "''") + "' order by sort");
      return GetDocAsPDF(DocID, db.dsdaten.Tables[0]);
    }
    public clsdok GetDocAsPDF(string Docid, DataTable pdfparameters = null)
    {
      // GetDoc runs outside the try, so database errors reach the caller; conversion errors inside
      // it return the document unconverted.
      clsdok doc = GetDoc(Docid);
      try
      {
        // Only the first letter counts, so "Dx" is handled as Word. An empty doktype makes
        // Substring throw, and the catch then returns the document as loaded.
        switch (doc.doktype.ToUpper().Substring(0, 1))
        {
          case "D":
            doc.dokument = Convert_Word_To_PDF(doc.dokument.ToString(), pdfparameters, false);
            doc.extension = "pdf";
            return doc;
          case "X":
            string pdf = Convert_Excel_To_PDF(doc.dokument.ToString());
            // Convert_Excel_To_PDF returns "" on failure; the Excel content and its extension are
            // then kept.
            if (pdf == "")
            {
              return doc;
            }
            doc.dokument = pdf;
            doc.extension = "pdf";
            return doc;
          case "P":
            return doc;
          default:
            return doc;
        }
      }
      catch { return doc; }
    }

    public clsdok GetDoc(string Docid)
    {
      DB db = new DB(connectionstring);
      clsdok ret = db.GetDocumentAsBase64(Docid);
      // Only when the database gives no type is the content checked.
      if (ret.doktype == "")
      {
        ret.doktype = Get_FileType(ret.dokument);
      }
      return ret;
    }
    /// <summary>
    /// The whole file is read into one array; a length above int.MaxValue makes Convert.ToInt32
    /// throw OverflowException.
    /// </summary>
    public string ConvertFileToBase64(string fileName)
    {
      string base64String = "";
      using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
      {
        BinaryReader binaryReader = new BinaryReader(fileStream);
        base64String = Convert.ToBase64String(binaryReader.ReadBytes(Convert.ToInt32(fileStream.Length)));
        fileStream.Close();
      }
      return base64String;
    }
    /// <summary>
    /// Data counts as Word when DocIO opens it with auto-detected format and reports that format;
    /// any exception means not Word, and the document is disposed either way.
    /// </summary>
    private bool Is_WordDocument(MemoryStream stream)
    {
      WordDocument wordDocument = new WordDocument();
      try
      {
        wordDocument.Open(stream, FormatType.Automatic);
        wordDocument.ActualFormatType.ToString();

        return true;
      }
      catch
      {
        return false;
      }
      finally
      {
        wordDocument.Dispose();
        wordDocument = null;
      }
    }

    /// <summary>
    /// Data counts as Excel when XlsIO opens it as a workbook and reports a version; the engine is
    /// disposed in every case.
    /// </summary>
    private bool Is_ExcelDocument(MemoryStream stream)
    {
      ExcelEngine excelEngine = new ExcelEngine();
      IApplication application = excelEngine.Excel;
      try
      {
        IWorkbook workbook = application.Workbooks.Open(stream);

        workbook.Version.ToString();
        return true;
      }
      catch { return false; }
      finally
      {
        excelEngine.Dispose();
        application = null;
        excelEngine = null;
      }
    }

    private bool Is_PDFDocument(string b64)
    {
      try
      {
        // Any data that PdfLoadedDocument can parse counts as PDF; the loaded document is closed
        // again.
        PdfLoadedDocument pdfDocument = new PdfLoadedDocument(Helper.EncodeExtensions.DecodeBase642ByteArray(b64));
        pdfDocument.Close(true);
        return true;
      }
      catch
      {
        return false;
      }
    }
    /// <summary>
    /// Without parameter rows the document is converted in one piece with embedded fonts;
    /// useseettings also updates fields, enables alternate chunks and detects complex scripts. With
    /// rows, three passes run by Funktion: 1 edits the whole document, 2 splits it into two parts,
    /// 3 edits single copies.
    /// </summary>
    public string Convert_Word_To_PDF(string document, DataTable pdfparameters = null, bool useseettings = false)
    {
      WordDocument ff = new WordDocument(new MemoryStream(System.Convert.FromBase64String(document)), FormatType.Automatic);
      if (pdfparameters == null)
      {
        using (DocToPDFConverter converter = new DocToPDFConverter())
        {
          converter.Settings.EmbedFonts = true;

          if (useseettings)
          {
            converter.Settings.UpdateDocumentFields = true;
            converter.Settings.EnableAlternateChunks = true;
            converter.Settings.AutoDetectComplexScript = true;
          }

          using (PdfDocument pdfDocument = converter.ConvertToPDF(ff))
          {
            MemoryStream ms = new MemoryStream();
            pdfDocument.Save(ms);
            return Convert.ToBase64String(ms.ToArray());
          }
        }
      }
      // sourcedocument holds the two parts of a split. destinationdocument has slots 0 to 2, so a
      // Kopienummer above 2 throws IndexOutOfRangeException.
      WordDocument[] sourcedocument = new WordDocument[2];
      WordDocument[] destinationdocument = new WordDocument[3];
      bool split = false;
      DOCGEN.Klassen.SyncFWord syncfusionword = new DOCGEN.Klassen.SyncFWord("", "");

      foreach (DataRow dr in pdfparameters.Rows)
      {
        // Funktion 1 edits ff before any split, so its replacements reach every part and copy.
        // Types other than 2 and 4 are ignored.
        if (dr["Funktion"].ToString() == "1")
        {
          // Ersetze Text
          switch (dr["OfficeElementType"].ToString())
          {
            case "2":
              // Text im Feld
              syncfusionword.Replace_Fieldtext(ref ff, dr["OfficeElement"].ToString(), dr["OfficeElementInhaltNeu"].ToString());
              break;
            case "4":
              // normaler Text
              syncfusionword.Replace_Text(ref ff, dr["OfficeElementInhaltAlt"].ToString(), dr["OfficeElementInhaltNeu"].ToString());
              break;
            default:
              break;
          }

        }
      }
      // Each Funktion 2 row makes both part slots new documents and splits ff at the number in
      // OfficeElementInhaltneu. With several such rows, only the split from the last row is kept.
      foreach (DataRow dr in pdfparameters.Rows)
      {
        if (dr["Funktion"].ToString() == "2")
        {
          sourcedocument[0] = new WordDocument();

          sourcedocument[1] = new WordDocument();
          syncfusionword.SplitDocument(ref ff, ref sourcedocument[0], System.Convert.ToInt32(dr["OfficeElementInhaltneu"]));
          syncfusionword.SplitDocument_Part2(ref ff, ref sourcedocument[1], System.Convert.ToInt32(dr["OfficeElementInhaltneu"]));
          split = true;

        }
      }

      if (!split)
      {
        // Without a split row the document, with the replacements of the first pass, is converted
        // as one piece.
        MemoryStream ungeteilt = new MemoryStream();
        ff.Save(ungeteilt, ff.ActualFormatType);
        // The recursive call passes null parameters, so it takes the single-piece path and returns
        // directly.
        return Convert_Word_To_PDF(Convert.ToBase64String(ungeteilt.ToArray()), null, useseettings);
      }
      else
      {

        // Slot 0 is the first part itself, not a clone. dokumentteil must be 1 or 2 to select a
        // part.
        destinationdocument[0] = sourcedocument[0];

        // A new slot is filled only when Kopienummer goes above the highest one seen so far. Rows
        // should come in ascending copy order. For example, copy numbers 1, 1, 2 fill slots 1 and
        // 2 from each row's dokumentteil. Each copy is a clone of its part, so the replacements of
        // one copy leave the others and slot 0 unchanged.
        int anzkopien = 0;
        foreach (DataRow dr in pdfparameters.Rows)
        {
          if (Convert.ToInt32(dr["Kopienummer"]) > anzkopien)
          {
            anzkopien = Convert.ToInt32(dr["Kopienummer"]);
            destinationdocument[anzkopien] = sourcedocument[Convert.ToInt32(dr["dokumentteil"]) - 1].Clone();
          }
        }

        // Funktion 3 rows edit only the copy that their Kopienummer names, then update its fields
        // so the new values show in the PDF.
        foreach (DataRow dr in pdfparameters.Rows)
        {
          if (dr["Funktion"].ToString() == "3")
          {
            // Ersetze Text
            switch (dr["OfficeElementType"].ToString())
            {
              case "2":
                // Text im Feld
                ff = destinationdocument[Convert.ToInt32(dr["Kopienummer"])];
                syncfusionword.Replace_Fieldtext(ref ff, dr["OfficeElement"].ToString(), dr["OfficeElementInhaltNeu"].ToString());
                ff.UpdateDocumentFields();
                destinationdocument[Convert.ToInt32(dr["Kopienummer"])] = ff;
                break;
              case "4":
                // normaler Text
                ff = destinationdocument[Convert.ToInt32(dr["Kopienummer"])];
                syncfusionword.Replace_Text(ref ff, dr["OfficeElementInhaltAlt"].ToString(), dr["OfficeElementInhaltNeu"].ToString());
                ff.UpdateDocumentFields();
                destinationdocument[Convert.ToInt32(dr["Kopienummer"])] = ff;
                break;
              default:
                break;
            }

          }
        }
        using (PdfDocument resultPdfDocument = new PdfDocument())
        {
          // Every slot is converted with embedded fonts and then merged in slot order: slot 0
          // first, then copy 1, then copy 2.
          PdfDocument[] primaryDocument = new PdfDocument[destinationdocument.Count()];
          for (int i = 0; i < destinationdocument.Count(); i++)
          {
            using (DocToPDFConverter converter = new DocToPDFConverter())
            {
              converter.Settings.EmbedFonts = true;
              primaryDocument[i] = converter.ConvertToPDF(destinationdocument[i]);
            }
          }
          MemoryStream[] pStream = new MemoryStream[primaryDocument.Count()];
          for (int i = 0; i < primaryDocument.Count(); i++)
          {
            pStream[i] = new MemoryStream();
            primaryDocument[i].Save(pStream[i]);
          }
          PdfDocument.Merge(resultPdfDocument, pStream);
          MemoryStream ms = new MemoryStream();
          resultPdfDocument.Save(ms);
          return Convert.ToBase64String(ms.ToArray());
        }
      }
      return "";
    }
    /// <summary>
    /// Opens Base64 workbook data with Xlsx as the default version and converts it with embedded
    /// fonts. Any exception yields "", which callers treat as a failed conversion.
    /// </summary>
    public string Convert_Excel_To_PDF(string document)
    {
      try
      {
        using (ExcelEngine excelEngine = new ExcelEngine())
        {
          IApplication application = excelEngine.Excel;
          application.DefaultVersion = ExcelVersion.Xlsx;
          MemoryStream excelStream = new MemoryStream(Convert.FromBase64String(document));
          IWorkbook workbook = application.Workbooks.Open(excelStream);
          ExcelToPdfConverter excelToPdfConverter = new ExcelToPdfConverter(workbook);
          ExcelToPdfConverterSettings settings = new ExcelToPdfConverterSettings();

          //Convert Excel.
          settings.EmbedFonts = true;
          PdfDocument pdfDocument = excelToPdfConverter.Convert(settings);
          MemoryStream ms = new MemoryStream();
          pdfDocument.Save(ms);
          return Convert.ToBase64String(ms.ToArray());
        }
      }
      catch
      {
      }
      return "";
    }

    /// <summary>
    /// Builds a SyncFWord with an empty URI and key and passes the document string to it unchanged
    /// for printing.
    /// </summary>
    public void Print_Doc(string document)
    {
      DOCGEN.Klassen.SyncFWord syncfusionword = new DOCGEN.Klassen.SyncFWord("", "");
      syncfusionword.Print_Word(document);
    }
  }
}
