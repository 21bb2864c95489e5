// Stand-in for Microsoft.Office.Interop.Word: Word is a host program, so this opens and saves the
// file through the Word stand-in's document classes, exports PDF through the stand-in converter,
// and only records macros, since there is no VBA to run them.
using DocumentFormat.OpenXml;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
  public enum WdExportFormat { wdExportFormatPDF = 17 }
  public enum WdReplace { wdReplaceAll = 2 }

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
    public Range Content => new Range(document, null, 0, Positions(document).Count - 1);

    public Range Range(int Start, int End)
    {
      return new Range(document, null, Start, End);
    }

    /// <summary>
    /// The positions of the body: each paragraph's items (text runs, bookmark markers, breaks) and
    /// then the paragraph itself for its end, in document order. They are counted instead of
    /// characters; position p lies just before the p-th of them.
    /// </summary>
    internal static List<OpenXmlElement> Positions(WordDocument document)
    {
      return document.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.Paragraph>().SelectMany(p => p.ChildElements.Where(c => !(c is DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties)).Append(p)).ToList();
    }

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

    /// <summary>
    /// From just before its start marker to just after its end marker.
    /// </summary>
    public Range Range
    {
      get
      {
        Syncfusion.DocIO.DLS.Bookmark bookmark = document.Bookmarks.FindByName(name);
        List<OpenXmlElement> positions = Document.Positions(document);
        return new Range(document, name, positions.IndexOf(bookmark.BookmarkStart.Element), positions.IndexOf(bookmark.BookmarkEnd.Element) + 1);
      }
    }
  }

  public class Range
  {
    private readonly WordDocument document;
    private readonly string bookmark;

    internal Range(WordDocument document, string bookmark, int start, int end)
    {
      this.document = document;
      this.bookmark = bookmark;
      Start = start;
      End = end;
    }

    public int Start { get; }
    public int End { get; }
    public Find Find => new Find(document);

    /// <summary>
    /// A bookmark's range is filled between its own markers. Any other range gets a temporary
    /// bookmark from Start to End, which is filled and dropped again.
    /// </summary>
    public string Text
    {
      set
      {
        string name = bookmark ?? "_TempRange";
        if (bookmark == null)
        {
          List<OpenXmlElement> positions = Document.Positions(document);
          Insert(positions[Start], new BookmarkStart(document, name).Element);
          Insert(positions[End], new BookmarkEnd(document, name).Element);
        }
        BookmarksNavigator navigator = new BookmarksNavigator(document);
        navigator.MoveToBookmark(name);
        navigator.ReplaceBookmarkContent(value, true);
        if (bookmark == null)
        {
          document.Bookmarks.Remove(document.Bookmarks.FindByName(name));
        }
      }
    }

    private static void Insert(OpenXmlElement position, OpenXmlElement marker)
    {
      if (position is DocumentFormat.OpenXml.Wordprocessing.Paragraph paragraph)
      {
        paragraph.AppendChild(marker);
      }
      else
      {
        position.InsertBeforeSelf(marker);
      }
    }
  }

  /// <summary>
  /// Searches the whole document: Content is the one range that DOCGEN searches.
  /// </summary>
  public class Find
  {
    private readonly WordDocument document;

    internal Find(WordDocument document)
    {
      this.document = document;
    }

    /// <summary>
    /// Replaces every match through the Word stand-in; true when there was one.
    /// </summary>
    public bool Execute(string FindText, bool MatchCase, bool MatchWholeWord, string ReplaceWith, WdReplace Replace)
    {
      return document.Replace(FindText, ReplaceWith, MatchCase, MatchWholeWord) > 0;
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
