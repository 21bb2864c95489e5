using Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Database
{
  /// <summary>
  /// Reads and writes the document database (EDOKA). Every query leaves only its own result in
  /// dsdaten; values go in as parameters.
  /// </summary>
  public class DB
  {
    public string connectionstring = "";
    public DataSet dsdaten = new DataSet();

    /// <summary>
    /// New document IDs are this prefix and a 16-digit number.
    /// </summary>
    private const string IDPraefix = "DOCGEN";

    public DB()
    {
    }

    public DB(string Connectionstring)
    {
      this.connectionstring = Connectionstring;
    }

    /// <summary>
    /// StoredProc runs sql as a stored procedure's name; is_SQL_String false reads the whole table
    /// or view that sql names.
    /// </summary>
    public void Get_Tabledata(string sql, bool StoredProc = false, bool is_SQL_String = true, List<SqlParameter> parameters = null)
    {
      dsdaten = new DataSet();
      using (SqlConnection conn = new SqlConnection(connectionstring))
      using (SqlCommand cmd = new SqlCommand(is_SQL_String ? sql : "Select * from " + sql, conn))
      {
        cmd.CommandType = StoredProc ? CommandType.StoredProcedure : CommandType.Text;
        if (parameters != null)
        {
          cmd.Parameters.AddRange(parameters.ToArray());
        }
        new SqlDataAdapter(cmd).Fill(dsdaten);
      }
    }

    private static SqlParameter Param(string name, object value)
    {
      return new SqlParameter(name, value ?? DBNull.Value);
    }

    /// <summary>
    /// The document's template as Base64 in column 0 and its number in column "nr".
    /// </summary>
    public DataTable Get_Vorlage_By_DokumentID(string dokumentid, bool useoffice, string filename)
    {
      Get_Tabledata("Select dbo.BinaryToBase64(v.vorlage) as vorlage, v.office_vorlage_dateinr as nr from dokument d inner join office_vorlage_datei v on v.office_vorlage_dateinr = d.office_vorlage_dateinr where d.dokumentid = @dokumentid", false, true, new List<SqlParameter> { Param("@dokumentid", dokumentid) });
      return dsdaten.Tables[0];
    }

    /// <summary>
    /// The template's type (DOCX, XLSX, PDF, ...) in column 0 and its extension in column 1.
    /// </summary>
    public DataTable Get_ApplicationType_from_Vorlage(int vorlagenr)
    {
      Get_Tabledata("Select applikation, extension from office_vorlage_datei where office_vorlage_dateinr = @nr", false, true, new List<SqlParameter> { Param("@nr", vorlagenr) });
      return dsdaten.Tables[0];
    }

    /// <summary>
    /// The stored document as Base64, its type ("" when the database has none) and extension.
    /// </summary>
    public clsdok GetDocumentAsBase64(string dokumentid)
    {
      Get_Tabledata("Select dbo.BinaryToBase64(dokument) as dokument, doktype, extension from dokument where dokumentid = @dokumentid", false, true, new List<SqlParameter> { Param("@dokumentid", dokumentid) });
      DataRow r = dsdaten.Tables[0].Rows[0];
      return new clsdok(r[0].ToString(), r[1].ToString(), r[2].ToString());
    }

    /// <summary>
    /// Stores a new document row and returns its ID: the prefix and the next 16-digit number.
    /// </summary>
    public string Create_EDOKA_Doc(clsDocData docdata)
    {
      Get_Tabledata("Select max(dokumentid) from dokument where dokumentid like @praefix", false, true, new List<SqlParameter> { Param("@praefix", IDPraefix + "%") });
      string letzte = dsdaten.Tables[0].Rows[0][0].ToString();
      string dokumentid = IDPraefix + (letzte == "" ? 1 : Convert.ToInt64(letzte.Substring(IDPraefix.Length)) + 1).ToString("D16");
      List<SqlParameter> parameters = new List<SqlParameter> { Param("@dokumentid", dokumentid), Param("@dokumenttypnr", docdata.DokumenttypNr), Param("@vorlagenr", docdata.VorlageNr), Param("@partnernr", docdata.PartnerNr), Param("@ersteller", docdata.Ersteller), Param("@bezeichnung", docdata.Bezeichnung) };
      Get_Tabledata("Insert into dokument (dokumentid, dokumenttypnr, office_vorlage_dateinr, partnernr, ersteller, bezeichnung, erstellt_am) values (@dokumentid, @dokumenttypnr, @vorlagenr, @partnernr, @ersteller, @bezeichnung, current_timestamp)", false, true, parameters);
      return dokumentid;
    }
  }
}
