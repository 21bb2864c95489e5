// Stand-in for Microsoft.Office.Interop.Word: Word is a host program, so this opens and saves the
// file through the Word stand-in's document classes, exports PDF through the stand-in converter,
// and only records macros, since there is no VBA to run them.
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
  public enum WdExportFormat { wdExportFormatPDF = 17 }

  public class Application
  {
    public Documents Documents { get; } = new Documents();
    public List<string> Makros { get; } = new List<string>();

    public void Run(string MacroName)
    {
      Makros.Add(MacroName);
    }

    public void Quit()
    {
    }
  }

  public class Documents
  {
    public Document Open(string FileName)
    {
      return new Document(FileName);
    }
  }

  public class Document
  {
    private readonly string path;
    private readonly WordDocument document;

    internal Document(string path)
    {
      this.path = path;
      document = new WordDocument(new MemoryStream(File.ReadAllBytes(path)), FormatType.Automatic);
    }

    public Bookmarks Bookmarks => new Bookmarks(document);
    public IEnumerable<FormField> FormFields => document.Sections.Cast<WSection>().SelectMany(s => s.Body.FormFields).Select(f => new FormField(f)).ToList();

    public void Save()
    {
      document.Save(path);
    }

    public void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat)
    {
      using (Syncfusion.DocToPDFConverter.DocToPDFConverter converter = new Syncfusion.DocToPDFConverter.DocToPDFConverter())
      {
        converter.ConvertToPDF(document).Save(OutputFileName);
      }
    }

    public void Close()
    {
      document.Dispose();
    }
  }

  public class Bookmarks
  {
    private readonly WordDocument document;

    internal Bookmarks(WordDocument document)
    {
      this.document = document;
    }

    public bool Exists(string Name)
    {
      return document.Bookmarks.FindByName(Name) != null;
    }

    public Bookmark this[string Name] => new Bookmark(document, Name);
  }

  public class Bookmark
  {
    private readonly WordDocument document;
    private readonly string name;

    internal Bookmark(WordDocument document, string name)
    {
      this.document = document;
      this.name = name;
    }

    public Bookmark Range => this;

    public string Text
    {
      set
      {
        BookmarksNavigator navigator = new BookmarksNavigator(document);
        navigator.MoveToBookmark(name);
        navigator.ReplaceBookmarkContent(value, true);
      }
    }
  }

  public class FormField
  {
    private readonly WFormField formField;

    internal FormField(WFormField field)
    {
      this.formField = field;
    }

    public string Name => formField.Name;

    public string Result
    {
      set { formField.Text = value; }
    }
  }
}
