/*
 * Edits Excel workbooks with XlsIO. create_nativ copies a workbook file to a new file with one
 * custom document property set and each "{property}" placeholder replaced by the value.
 * Generate_Excel writes each DocValue into the range named by its FieldName on every sheet. It
 * returns the workbook as Base64, or a PDF made by DocGet when Result_as_PDF is "True". get_values
 * reads the cell addressed by each table row's sheet, row and column back into that row.
 */
using Helper;
using Model;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace DOCGEN.Klassen
{
  public class SyncFExcel
  {
    public bool create_nativ(string property, string value, string base64, string originalfile, string destfile)
    {
      FileStream inputStream = new FileStream(originalfile, FileMode.Open, FileAccess.Read);
      FileStream outputStream = new FileStream(destfile, FileMode.Create);
      //Instance for workbook
      ExcelEngine excelEngine = new ExcelEngine();
      IWorkbook workbook = excelEngine.Excel.Workbooks.Open(inputStream);
      //If the Custom document  property already exist directly assigning the property value 

      try
      {
        workbook.CustomDocumentProperties[property].Text = value;
      }
      catch
      {
        // When setting the text throws, the property is removed and its text is then set again.
        workbook.CustomDocumentProperties.Remove(property);
        workbook.CustomDocumentProperties[property].Text = value;
      }

      //Replace the placeholder for value  
     
        workbook.Replace("{" + property + "}", value);
      //Save the excel document
      workbook.SaveAs(outputStream);
      workbook.Close();
      workbook = null;
      excelEngine.Dispose();
      //Close the document stream
      inputStream.Close();
      inputStream.Dispose();
      outputStream.Close();
      outputStream.Dispose();
      return true;
    }


    public string Generate_Excel(string base64, clsDocData docdata)
    {
      ExcelEngine excelEngine = new ExcelEngine();
      IApplication application = excelEngine.Excel;

      MemoryStream excelStream = new MemoryStream(EncodeExtensions.DecodeBase642ByteArray(base64));
      IWorkbook workbook = application.Workbooks.Open(excelStream, ExcelOpenType.ExcelDefault);

      // Each value is tried on every sheet. A field name that is not a valid range on a sheet
      // throws and is skipped, so one value can land on several sheets or on none.
      foreach (var docvalue in docdata.DocValues)
      {
        foreach (IWorksheet worksheet in workbook.Worksheets)
        {
          try
          {
            worksheet.Range[docvalue.FieldName].Text = docvalue.Value.ToString();
          }
          catch { }
        }
      }
      MemoryStream result = new MemoryStream();
      workbook.SaveAs(result);
      workbook.Close();
      workbook = null;
      excelEngine.Dispose();
      byte[] doc = result.ToArray();
      
      // The comparison is exact and case-sensitive, so only "True" produces a PDF. DocGet gets an
      // empty connection string, which Convert_Excel_To_PDF never reads.
      if (docdata.Result_as_PDF == "True")
      {
        DOCGEN.DocGet sf = new DocGet("");
        return sf.Convert_Excel_To_PDF(Convert.ToBase64String(doc));
      }
      return Convert.ToBase64String(doc);
    }
    public void get_values(ref DataTable dt, string excelfile)
    {
      ExcelEngine excelEngine = new ExcelEngine();
      IApplication application = excelEngine.Excel;
      MemoryStream excelStream = new MemoryStream(EncodeExtensions.DecodeBase642ByteArray(excelfile));
      IWorkbook workbook = application.Workbooks.Open(excelStream, ExcelOpenType.ExcelDefault);

      foreach (DataRow dr in dt.Rows)
      {
        int zeilenindex = Convert.ToInt32(dr["rowindex"]);
        int spaltenindex = Convert.ToInt32(dr["columnindex"]);

        // Each row supplies a sheet index plus row and column indexes, and the cell's value is
        // stored back into that row's value column as text.
        dr["value"] = workbook.Worksheets[Convert.ToInt32(dr["sheets"])].Range[zeilenindex, spaltenindex].Value.ToString();
      }

      workbook.Close();
      workbook = null;
      excelEngine.Dispose();
    }
  }
}
