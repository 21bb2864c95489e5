/*
 * Fills the value column of the given table from Base64 Excel data by passing both to
 * SyncFExcel.get_values.
 */
using Model;
using System.Data;

namespace DOCGEN.Klassen
{
    public class Excel_Reader
    {
    public void get_valus_from_excel(ref DataTable dt, string excel)
    {
      SyncFExcel sf = new SyncFExcel();
      sf.get_values(ref dt, excel);
      foreach (DataRow dr in dt.Rows)
      {
        Excel_Reader xx = new Excel_Reader();
      }
    }
  }
}
