using DOCGEN;
using DOCGEN.Klassen;
using Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Beispiel
{
  /// <summary>
  /// example CONNECTIONSTRING VORLAGE.docx Textmarke=Wert ...: gets a new document ID, fills the
  /// template's bookmarks with the values and writes ID.docx and ID.pdf.
  /// </summary>
  public class Program
  {
    public static void Main(string[] args)
    {
      clsDocData docdata = new clsDocData { UseEDOKA_Values = "true", PartnerNr = "1", Ersteller = Environment.UserName, DocMacros = new List<clsDocMacro>() };
      docdata.DocValues = args.Skip(2).Select(a => a.Split(new[] { '=' }, 2)).Select(a => new clsDocValue { TMBeginn = a[0], TMEnd = "", FieldName = "", Value = a[1] }).ToList();
      docdata.Dokumentid = new DocGen(args[0]).GenDocID(docdata);
      string word = new SyncFWord("", "").Generate_Word(Convert.ToBase64String(File.ReadAllBytes(args[1])), docdata);
      File.WriteAllBytes(docdata.Dokumentid + ".docx", Convert.FromBase64String(word));
      File.WriteAllBytes(docdata.Dokumentid + ".pdf", Convert.FromBase64String(new DocGet(args[0]).Convert_Word_To_PDF(word)));
      Console.WriteLine(docdata.Dokumentid);
    }
  }
}
