// Stand-in for Syncfusion.Presentation (Syncfusion is not served): the members that DOCGEN calls,
// doing the real work on DocumentFormat.OpenXml.
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using System.IO;
using System.Linq;

namespace Syncfusion.Presentation
{
  public interface IPresentation
  {
    CustomDocumentProperties CustomDocumentProperties { get; }
    ITextSelection[] FindAll(string given, bool caseSensitive, bool wholeWord);
    void Save(string path);
    void Close();
  }

  public interface ITextSelection
  {
    ITextPart GetAsOneTextPart();
  }

  public interface ITextPart
  {
    /// <summary>
    /// This stub only lets Text be set, unlike Syncfusion, where a text part's Text can also be
    /// read.
    /// </summary>
    string Text { set; }
  }

  public class Presentation : IPresentation
  {
    private readonly PresentationDocument document;

    private Presentation(PresentationDocument document)
    {
      this.document = document;
    }

    public static IPresentation Open(string path)
    {
      MemoryStream stream = new MemoryStream();
      stream.Write(File.ReadAllBytes(path), 0, (int)new FileInfo(path).Length);
      return new Presentation(PresentationDocument.Open(stream, true));
    }

    public CustomDocumentProperties CustomDocumentProperties => new CustomDocumentProperties(document);

    /// <summary>
    /// Gives null when nothing matches.
    /// </summary>
    public ITextSelection[] FindAll(string given, bool caseSensitive, bool wholeWord)
    {
      ITextSelection[] found = OpenXmlText.Find(document.PresentationPart.SlideParts.SelectMany(s => s.Slide.Descendants<DocumentFormat.OpenXml.Drawing.Paragraph>()), given, caseSensitive, wholeWord).Select(r => (ITextSelection)new TextPart(r)).ToArray();
      return found.Length == 0 ? null : found;
    }

    public void Save(string path)
    {
      document.Save();
      using (FileStream stream = new FileStream(path, FileMode.Create))
      {
        document.Clone(stream, true).Dispose();
      }
    }

    public void Close()
    {
      document.Dispose();
    }
  }

  internal class TextPart : ITextSelection, ITextPart
  {
    private readonly OpenXmlElement run;

    internal TextPart(OpenXmlElement run)
    {
      this.run = run;
    }

    public ITextPart GetAsOneTextPart()
    {
      return this;
    }

    public string Text
    {
      set { OpenXmlText.SetText(run, value); }
    }
  }

  public class CustomDocumentProperties
  {
    private readonly OpenXmlPackage package;

    internal CustomDocumentProperties(OpenXmlPackage package)
    {
      this.package = package;
    }

    /// <summary>
    /// Throws when a property of that name exists.
    /// </summary>
    public CustomDocumentProperty Add(string name)
    {
      if (Syncfusion.CustomProperties.Get(package, name) != null)
      {
        throw new System.ArgumentException("Property exists: " + name);
      }
      Syncfusion.CustomProperties.Set(package, name, "");
      return this[name];
    }

    public void Remove(string name)
    {
      Syncfusion.CustomProperties.Remove(package, name);
    }

    public CustomDocumentProperty this[string name] => new CustomDocumentProperty(package, name);
  }

  public class CustomDocumentProperty
  {
    private readonly OpenXmlPackage package;
    private readonly string name;

    internal CustomDocumentProperty(OpenXmlPackage package, string name)
    {
      this.package = package;
      this.name = name;
    }

    /// <summary>
    /// This stub only lets Value be set, unlike Syncfusion, where a property's Value can also be
    /// read.
    /// </summary>
    public object Value
    {
      set { Syncfusion.CustomProperties.Set(package, name, value?.ToString()); }
    }
  }
}
