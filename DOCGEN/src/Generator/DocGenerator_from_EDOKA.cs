/*
 * Builds a document for a document ID from the template found in the database. The template's
 * application type chooses Word, Excel or PDF handling. For Word and Excel, the field values and
 * macros for that ID are first loaded into the caller's clsDocData. The constructors store the
 * connection string, register the Syncfusion license and may keep a temp directory plus a REST
 * address and key for the Word generator. Generate_Doc_EDOKA calls generate_docdata, which fills
 * docdata by reference, then passes template and data to SyncFWord, clsWordEdit or SyncFExcel and
 * wraps the result in a clsdok.
 */
using DOCGEN.Klassen;
using Model;
using NLog;
using OnDocOffice;
using Syncfusion.Licensing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Remoting.Contexts;

namespace DOCGEN.Generator
{
    public class DocGenerator_from_EDOKA

    
    {
 

        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        public string connectionstring;
        public string DokumentID;
        /// <summary>
        /// Only the four-argument constructor sets this, and only the Office Word path reads it.
        /// </summary>
        public string tempdir;

        /// <summary>
        /// Registers the license before any Syncfusion class is used; every constructor calls it.
        /// </summary>
        public void Lic()
        {
            SyncfusionLicenseProvider.RegisterLicense("<SYNCFUSION_LICENSE_KEY>");
        }

        /// <summary>
        /// Both stay empty unless a constructor taking RestUri and ApiKey sets them; the Word path
        /// passes both to SyncFWord.
        /// </summary>
        public string apikey = "";
        public string resturi = "";

     
        public DocGenerator_from_EDOKA(string connectionstring)
        {
            this.connectionstring = connectionstring;
            Lic();

        }

        public DocGenerator_from_EDOKA(string connectionstring, string RestUri, string ApiKey)
        {
            this.connectionstring = connectionstring;
            Lic();
            apikey = ApiKey;
            resturi = RestUri;
        }

        public DocGenerator_from_EDOKA(string connectionstring, string tempdir, string RestUri, string ApiKey)
        {
            this.connectionstring = connectionstring;
            this.tempdir = tempdir;
            Lic();
            resturi = RestUri;
            apikey = ApiKey;
        }

      



        #region public
        /// <summary>
        /// generates a new edocument for the given documentid , output is a path to the generated document
        /// </summary>
        /// <param name="dokumentid"></param>
        /// <param name="useoffice"> if set true, generation will use office and not a syncfusion Word</param>
        /// <returns>returns a clsdok Object , wth path to the generated file, name of the generated file, and the document type as X,D,P,C</returns>
        public Model.clsdok Generate_Doc_EDOKA(string dokumentid, ref clsDocData docdata, bool useoffice = false)
        {
            Database.DB db = new Database.DB(this.connectionstring);
            // Only the first row is used: column 0 is the template handed to the generators, and
            // "nr" keys the application-type lookup. An empty result makes Rows[0] throw.
            System.Data.DataTable dokuments = db.Get_Vorlage_By_DokumentID(dokumentid, useoffice, "");
            db.dsdaten.Tables.Clear();
            System.Data.DataTable doktype = db.Get_ApplicationType_from_Vorlage(System.Convert.ToInt32(dokuments.Rows[0]["nr"].ToString()));
            // Column 0 of the type row picks the branch below, compared upper-cased, and column 1
            // becomes the result's extension.
            string typef = doktype.Rows[0][0].ToString();
            string ext = doktype.Rows[0][1].ToString();

            switch (typef.ToUpper())
            {
                // Case 0 ' Word
                case "DOCX":
                case "DOCM":
                case "WORD":
                case "DOTM":
                case "DOC":
                case "DOT":

                    DOCGEN.Klassen.SyncFWord gen = new DOCGEN.Klassen.SyncFWord(resturi, apikey);

                    generate_docdata(dokumentid, ref docdata);

                    Model.clsdok r = new Model.clsdok("", "", "");
                    
                    // With useoffice false, the Syncfusion generator builds the file. Otherwise
                    // clsWordEdit receives r by reference, together with the connection string,
                    // temp directory, ID, type and extension.
                    if (!useoffice)
                         r.dokument = gen.Generate_Word(dokuments.Rows[0][0].ToString(), docdata, "", "", "");
                    else
                    {
                        clsWordEdit we = new OnDocOffice.clsWordEdit("","","");
                        r.dokument = we.Generate_Word_in_Office(ref docdata, ref r, dokuments.Rows[0][0].ToString(), connectionstring, tempdir, dokumentid, typef,ext);

                    }
                   

                    
                    // These are assigned after either generator has run, so doktype and extension
                    // end up with these values whatever clsWordEdit did to r.
                    r.doktype = "D";
                    r.extension = doktype.Rows[0][1].ToString();

                    return r ;
                // Case 1 ' Excel
                case "XLSM":
                case "XLSX":
                case "XLST":
                case "XLT":
                case "XLS":
                case "EXCEL":
                    SyncFExcel gen2 = new SyncFExcel();
                    generate_docdata(dokumentid , ref docdata);

                    Model.clsdok r2 = new Model.clsdok("", "", "");
                    r2.dokument = gen2.Generate_Excel(dokuments.Rows[0][0].ToString(), docdata);
                    // Excel results are marked X, Word results D.
                    r2.doktype = "X";
                    r2.extension = doktype.Rows[0][1].ToString();
                    return r2;
                // Case 2 PDF 
                case "PDF":
                case "ACROBAT":
                case "FORMULAR":
                case "DOKUMENT":
                    {
                        // merely passthrough without editing
                        Model.clsdok d = new Model.clsdok("", "", "");
                        // No docdata is loaded here, and doktype and extension keep whatever the
                        // constructor gave them; the template value is returned as is.
                        d.dokument = dokuments.Rows[0][0].ToString();
                        return d;
                    }

                default:
                    {
                        
                        // Unknown types are only logged; leaving the switch falls through to the
                        // empty clsdok returned below.
                        Logger.Info("DocGenerator_from_EDOKA: FileType unknown" + typef);
                        break;
                    }
            }

            return new clsdok("", "" ,"");

        }







        /// <summary>
        /// Gets the Value for a given documentid via database and stored procedure
        /// </summary>
        /// <param name="dokumentid"></param>
        /// <remarks></remarks>
        public void generate_docdata(string dokumentid , ref clsDocData docdata)
        {


            List<clsDocValue> docvalues = new List<clsDocValue>();
            Database.DB db = new Database.DB(this.connectionstring);

            // Runs sp_dokumentwerte with the ID and 0. Each row supplies a begin bookmark, end
            // bookmark, field name and value.
            db.Get_Tabledata("exec sp_dokumentwerte '" + SqlLiteral(dokumentid) + "',0", false, true, null);

            foreach (System.Data.DataRow r  in db.dsdaten.Tables[0].Rows)
            {
                clsDocValue v = new clsDocValue();

                v.TMBeginn = r["beginntextmarke"].ToString();
                v.TMEnd = r["endetextmarke"].ToString();
                v.FieldName = r["feldname"].ToString();

                v.Value = r["xvalue"].ToString();
                docvalues.Add(v);

            }

            // Replaces any values already held in docdata instead of appending to them.
            docdata.DocValues = docvalues;

            // Macros come back sorted by reihenfolge, and the list keeps that order for the
            // generators. Names and bookmarks are trimmed.
            db.Get_Tabledata("Select * from view_ER_Makros where dokumentid='" + SqlLiteral(dokumentid) + "' order by reihenfolge", false, true, null);

            List<clsDocMacro> macros = new List<clsDocMacro>();
            foreach (System.Data.DataRow r in db.dsdaten.Tables[0].Rows)
            {
                clsDocMacro _Makro = new clsDocMacro();
               
                _Makro.Name = r["makro"].ToString().Trim();
                _Makro.BookMark = r["BookMark"].ToString().Trim();
                macros.Add(_Makro);
            }

            docdata.DocMacros = macros;

        }
        #endregion

        private static string SqlLiteral(string value)
        {
            // Doubles single quotes so the value stays inside its quoted SQL literal, e.g. ab'c
            // becomes ab''c; null becomes an empty string.
            return value == null ? "" : value.Replace("'", "''");
        }

    }
}
