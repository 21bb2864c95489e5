/*
 * Creates document records and builds mail-merge Word documents. Each of the three constructors
 * registers the Syncfusion license, and any connection string given is also passed to the shared
 * DB instance; the REST URI and API key are only stored. GenDocID keeps the passed data in DocData
 * and creates and logs a database document only when UseEDOKA_Values reads "true" in any letter
 * case. generate_serienbrief does not use those fields: it copies a serienbrief's settings into a
 * fresh clsDocData and has SyncFWord render the template with it.
 */
using Database;
using DOCGEN.Klassen;
using Model;
using Syncfusion.Licensing;
using System;
using System.Collections.Generic;
using Logging;
using NLog;

namespace DOCGEN
{
  public class DocGen
  {
    public void Lic()
    {
      SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
    }

    public edoka_dms.clsConnectionProvider conn_edoka = new edoka_dms.clsConnectionProvider();

    /// <summary>
    /// Holds the ID from the last GenDocID call, or "" when that call did not use EDOKA values.
    /// </summary>
    public string DokumentID = "";
    public string connectionstring = "";

    public clsDocData DocData = new clsDocData();
    private Database.DB db = new Database.DB();
    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

    public string apikey = "";
    public string resturi = "";

    public DocGen()
    {
      Lic();
    }
    public DocGen(string Connectionstring)
    {
      this.connectionstring = Connectionstring;
      this.db.connectionstring = this.connectionstring;
      Lic();
    }
    public DocGen(string Connectionstring, string RestURI, string ApiKey)
    {
      this.connectionstring = Connectionstring;
      this.db.connectionstring = this.connectionstring;
      Lic();

      this.resturi = RestURI;
      this.apikey = ApiKey;
    }

    public string GenDocID(clsDocData docdata)
    {
      DocData = docdata;
      // ToUpper makes the check ignore letter case, so "True" and "true" both create a record; any
      // other value, including "", sets the ID to "" and skips the database and the log entry.
      if (DocData.UseEDOKA_Values.ToUpper() == "TRUE")
      {
        DokumentID = db.Create_EDOKA_Doc(DocData);
        DocLog.Info("Dokument erstellt", "DocGen", DokumentID, docdata.PartnerNr.ToString(), docdata.Ersteller.ToString());
      }
      else
      {
        DokumentID = "";
      }

      return DokumentID;

    }

    public string Barcodetest(string dokumentid)
    {
      return "";
    }


    public string generate_pdf(string dokumentid)
    {
      return "";
    }

    /// <summary>
    /// The resturi and apikey parameters, not the instance fields, configure the renderer. Only the
    /// dokument value from Generate_Word is returned; the clsdok wrapper and its doktype stay
    /// local.
    /// </summary>
    public string generate_serienbrief(string vorlage, serienbrief sb, string dokumentid, string resturi, string apikey)
    {
      DOCGEN.Klassen.SyncFWord sfword = new DOCGEN.Klassen.SyncFWord(resturi, apikey);
      clsdok neu = new clsdok("", "", "");
      clsDocData neudata = new clsDocData();
      neudata.DocMacros = new List<clsDocMacro>();
      neudata.Dokumentid = dokumentid;
      neudata.DokumentDatum = sb.dokumentdatum.ToString();
      neudata.Unterschrift_Links = sb.unterschriftlinks.ToString();
      neudata.Unterschrift_Rechts = sb.unterschriftrechts.ToString();
      neudata.DocValues = sb.DocValues;
      neudata.As_Faksimile = sb.faksimile_unterschrfit.ToString();
      neudata.Form_ohne_Unterschrift = sb.ohne_unterschrift;
      // Only a vertrag value of exactly 1 turns the barcode on.
      neudata.Barcode = sb.vertrag == 1;
      neudata.VorlageNr = sb.officevorlagenr.ToString();
      neudata.barcode_height = sb.barcode_height;
      neudata.barcode_width = sb.barcode_width;
      neudata.barcode_top = sb.barcode_top;
      neudata.barcode_left = sb.barcode_left;
      neudata.barcode_horizontal = sb.barcode_horizontal;
      neudata.barcode_font = sb.barcode_font;
      // barcode_fontsize goes through Convert.ToInt32, so a value it cannot convert throws before
      // any rendering starts.
      neudata.barcode_fontsize = Convert.ToInt32(sb.barcode_fontsize);
      neudata.barcode_textposition = sb.barcode_textposition;
      neudata.barcode_zusatz = sb.barcode_zusatz;
      neudata.barcode_type = sb.barcode_type;
      neudata.barcode_content = sb.barcode_content;
      neudata.barcode_text = sb.barcode_text;
      neu.dokument = sfword.Generate_Word(vorlage, neudata, sb.img_unterschriftlinks, sb.img_unterschrfitrechts, sb.img_faktura);
      neu.doktype = "D";
      sfword = null;
      return neu.dokument;
    }
  }

  public class print
  {
    public bool printWord()
    {
      OfficePrinter.OnDocOffice WordPrinter = new OfficePrinter.OnDocOffice();
      WordPrinter.PrintWordToPDF(@"X:\docdemo\0FNH8OFO.docx", @"X:\docdemo\0FNH8OFO.docx.pdf");
      return true;
    }
  }
}
