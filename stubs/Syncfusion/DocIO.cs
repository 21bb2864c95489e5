// Stand-in for Syncfusion.DocIO (Syncfusion's Word library, not served): the members that DOCGEN
// calls, doing the real work on DocumentFormat.OpenXml. Sections are the body split at section
// breaks; every entity is a live view of its Open XML element.
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Syncfusion.DocIO.DLS;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Syncfusion.DocIO
{
  public enum FormatType { Automatic, Docx, Dotx, Docm, Dotm, Word2013, Word2007Dotm, Rtf }
}

namespace Syncfusion.DocIO.DLS
{
  using DocumentFormat.OpenXml.Wordprocessing;
  using W = DocumentFormat.OpenXml.Wordprocessing;

  public enum CompatibilityMode { Word2010 = 14, Word2013 = 15 }
  public enum ProtectionType { NoProtection, AllowOnlyFormFields }
  public enum BreakType { LineBreak, PageBreak }
  public enum EntityType { Paragraph, Table }
  public enum HorizontalOrigin { Page }
  public enum VerticalOrigin { Page }
  public enum TextWrappingStyle { Inline, Square }
  public enum TextWrappingType { Both, Largest }

  public class WordDocument : IDisposable
  {
    internal WordprocessingDocument Package;
    private readonly Dictionary<string, string> bookmarkIds = new Dictionary<string, string>();

    public WordDocument()
    {
      MemoryStream stream = new MemoryStream();
      using (WordprocessingDocument created = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
      {
        created.AddMainDocumentPart().Document = new Document(new Body());
      }
      Load(stream);
    }

    public WordDocument(Stream stream, FormatType type)
    {
      Open(stream, type);
    }

    /// <summary>
    /// Throws for anything that is not a Word package.
    /// </summary>
    public void Open(Stream stream, FormatType type)
    {
      // The format type is never read: every stream is loaded as a Word Open XML package, where
      // DocIO also reads other formats such as RTF when told so.
      MemoryStream copy = new MemoryStream();
      stream.CopyTo(copy);
      Load(copy);
    }

    public void Open(string path, FormatType type)
    {
      using (FileStream stream = File.OpenRead(path))
      {
        Open(stream, type);
      }
    }

    private void Load(MemoryStream stream)
    {
      WordprocessingDocument package = WordprocessingDocument.Open(stream, true);
      Body body = package.MainDocumentPart.Document.Body;
      if (body.GetFirstChild<SectionProperties>() == null && body.HasChildren)
      {
        body.AppendChild(new SectionProperties());
      }
      Package?.Dispose();
      Package = package;
      bookmarkIds.Clear();
    }

    internal Body Body => Package.MainDocumentPart.Document.Body;

    internal IEnumerable<OpenXmlElement> Roots()
    {
      MainDocumentPart main = Package.MainDocumentPart;
      return new OpenXmlElement[] { main.Document }.Concat(main.HeaderParts.Select(h => h.Header)).Concat(main.FooterParts.Select(f => f.Footer));
    }

    private Settings SettingsPart()
    {
      DocumentSettingsPart part = Package.MainDocumentPart.DocumentSettingsPart ?? Package.MainDocumentPart.AddNewPart<DocumentSettingsPart>();
      return part.Settings ?? (part.Settings = new Settings());
    }

    public FormatType ActualFormatType
    {
      get
      {
        switch (Package.DocumentType)
        {
          case WordprocessingDocumentType.Template: return FormatType.Dotx;
          case WordprocessingDocumentType.MacroEnabledDocument: return FormatType.Docm;
          case WordprocessingDocumentType.MacroEnabledTemplate: return FormatType.Dotm;
          default: return FormatType.Docx;
        }
      }
    }

    public DocumentSettings Settings => new DocumentSettings(SettingsPart());
    public WSectionCollection Sections => new WSectionCollection(this);
    public BookmarkCollection Bookmarks => new BookmarkCollection(this);
    public CustomDocumentProperties CustomDocumentProperties => new CustomDocumentProperties(Package);

    public ProtectionType ProtectionType
    {
      get
      {
        DocumentProtection protection = SettingsPart().GetFirstChild<DocumentProtection>();
        return protection != null && protection.Enforcement != null && protection.Enforcement.Value ? ProtectionType.AllowOnlyFormFields : ProtectionType.NoProtection;
      }
    }

    public void Protect(ProtectionType type, string password)
    {
      // The password is ignored and no password hash is written, unlike DocIO, which protects the
      // document with the given password.
      Settings settings = SettingsPart();
      settings.RemoveAllChildren<DocumentProtection>();
      if (type == ProtectionType.AllowOnlyFormFields)
      {
        settings.AddChild(new DocumentProtection { Edit = DocumentProtectionValues.Forms, Enforcement = true });
      }
    }

    /// <summary>
    /// Gives the id of a bookmark name, the same for its start and its end marker.
    /// </summary>
    internal string BookmarkId(string name)
    {
      if (!bookmarkIds.ContainsKey(name))
      {
        IEnumerable<W.BookmarkStart> starts = Body.Descendants<W.BookmarkStart>();
        W.BookmarkStart existing = starts.FirstOrDefault(b => b.Name == name);
        bookmarkIds[name] = existing != null ? existing.Id.Value : (starts.Select(b => int.Parse(b.Id.Value)).Concat(bookmarkIds.Values.Select(int.Parse)).DefaultIfEmpty(0).Max() + 1).ToString();
      }
      return bookmarkIds[name];
    }

    /// <summary>
    /// Gives null when nothing matches.
    /// </summary>
    public TextSelection[] FindAll(string given, bool caseSensitive, bool wholeWord)
    {
      List<OpenXmlElement> runs = Syncfusion.OpenXmlText.Find(Roots().SelectMany(r => r.Descendants<Paragraph>()), given, caseSensitive, wholeWord);
      return runs.Count == 0 ? null : runs.Select(r => new TextSelection(new WTextRange(this, r))).ToArray();
    }

    public TextSelection Find(string given, bool caseSensitive, bool wholeWord)
    {
      return FindAll(given, caseSensitive, wholeWord)?[0];
    }

    public int Replace(string given, string replace, bool caseSensitive, bool wholeWord)
    {
      TextSelection[] found = FindAll(given, caseSensitive, wholeWord) ?? new TextSelection[0];
      foreach (TextSelection selection in found)
      {
        selection.GetAsOneRange().Text = replace;
      }
      return found.Length;
    }

    /// <summary>
    /// Updates DOCPROPERTY fields, simple and complex, from the custom document properties.
    /// </summary>
    public void UpdateDocumentFields()
    {
      // Only DOCPROPERTY fields change here; DocIO's field update also recomputes other field
      // kinds, such as formula and IF fields.
      foreach (OpenXmlElement root in Roots())
      {
        foreach (SimpleField field in root.Descendants<SimpleField>().ToList())
        {
          string value = PropertyValue(field.Instruction);
          if (value != null)
          {
            field.RemoveAllChildren<Run>();
            field.AppendChild(new Run(new W.Text(value)));
          }
        }
        foreach (FieldChar begin in root.Descendants<FieldChar>().Where(f => f.FieldCharType == FieldCharValues.Begin).ToList())
        {
          IEnumerable<Run> code = begin.Parent.ElementsAfter().OfType<Run>().TakeWhile(r => r.GetFirstChild<FieldChar>() == null);
          string value = PropertyValue(string.Concat(code.SelectMany(r => r.Elements<FieldCode>()).Select(c => c.Text)));
          if (value != null)
          {
            WFormField.SetResult((Run)begin.Parent, value);
          }
        }
      }
    }

    private string PropertyValue(string instruction)
    {
      // Only custom properties are looked up, so a DOCPROPERTY that names a built-in property such
      // as Title keeps its old result, which DocIO would fill in.
      Match match = Regex.Match(instruction ?? "", @"^\s*DOCPROPERTY\s+""?([^""\s]+)");
      return match.Success ? Syncfusion.CustomProperties.Get(Package, match.Groups[1].Value)?.InnerText : null;
    }

    public void Save(Stream stream, FormatType type)
    {
      if (type == FormatType.Rtf)
      {
        // The RTF written here holds only the plain text of the body's paragraphs, one \par each,
        // with no formatting, tables, pictures, headers or footers, where DocIO writes a full RTF
        // document.
        StringBuilder rtf = new StringBuilder(@"{\rtf1\ansi ");
        foreach (Paragraph paragraph in Body.Descendants<Paragraph>())
        {
          foreach (char c in Syncfusion.OpenXmlText.Text(paragraph))
          {
            rtf.Append(c == '\\' || c == '{' || c == '}' ? "\\" + c : c > 127 ? "\\u" + (int)c + "?" : c.ToString());
          }
          rtf.Append("\\par\r\n");
        }
        byte[] bytes = Encoding.ASCII.GetBytes(rtf.Append("}").ToString());
        stream.Write(bytes, 0, bytes.Length);
        return;
      }
      WordprocessingDocumentType wanted = type == FormatType.Dotx ? WordprocessingDocumentType.Template
        : type == FormatType.Docm ? WordprocessingDocumentType.MacroEnabledDocument
        : type == FormatType.Dotm || type == FormatType.Word2007Dotm ? WordprocessingDocumentType.MacroEnabledTemplate
        : type == FormatType.Automatic ? Package.DocumentType : WordprocessingDocumentType.Document;
      Package.Save();
      MemoryStream copy = new MemoryStream();
      using (WordprocessingDocument clone = (WordprocessingDocument)Package.Clone(copy, true))
      {
        if (clone.DocumentType != wanted)
        {
          clone.ChangeDocumentType(wanted);
        }
      }
      copy.WriteTo(stream);
    }

    public void Save(string path)
    {
      using (FileStream stream = new FileStream(path, FileMode.Create))
      {
        Save(stream, FormatType.Automatic);
      }
    }

    public WordDocument Clone()
    {
      MemoryStream stream = new MemoryStream();
      Save(stream, FormatType.Automatic);
      stream.Position = 0;
      return new WordDocument(stream, FormatType.Automatic);
    }

    /// <summary>
    /// Empties the document; it has no sections afterwards.
    /// </summary>
    public void Close()
    {
      Body.RemoveAllChildren();
    }

    public void Dispose()
    {
      Package?.Dispose();
    }
  }

  public class DocumentSettings
  {
    private readonly Settings settings;

    internal DocumentSettings(Settings settings)
    {
      this.settings = settings;
    }

    public CompatibilityMode CompatibilityMode
    {
      get
      {
        CompatibilitySetting mode = settings.Descendants<CompatibilitySetting>().FirstOrDefault(c => c.Name == CompatSettingNameValues.CompatibilityMode);
        return (CompatibilityMode)(mode != null ? int.Parse(mode.Val) : 12);
      }
      set
      {
        Compatibility compatibility = settings.GetFirstChild<Compatibility>();
        if (compatibility == null)
        {
          settings.AddChild(compatibility = new Compatibility());
        }
        compatibility.Elements<CompatibilitySetting>().Where(c => c.Name == CompatSettingNameValues.CompatibilityMode).ToList().ForEach(c => c.Remove());
        compatibility.AppendChild(new CompatibilitySetting { Name = CompatSettingNameValues.CompatibilityMode, Uri = "http://schemas.microsoft.com/office/word", Val = ((int)value).ToString() });
      }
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
    public void Add(string name, string value)
    {
      if (Syncfusion.CustomProperties.Get(package, name) != null)
      {
        throw new ArgumentException("Property exists: " + name);
      }
      Syncfusion.CustomProperties.Set(package, name, value);
    }

    public void Remove(string name)
    {
      Syncfusion.CustomProperties.Remove(package, name);
    }
  }

  public abstract class Entity
  {
    internal readonly WordDocument Document;
    internal OpenXmlElement Element;

    internal Entity(WordDocument document, OpenXmlElement element)
    {
      Document = document;
      Element = element;
    }

    public Entity Owner => Wrap(Document, Element?.Parent);

    /// <summary>
    /// The element that goes into the tree when the entity is added to container.
    /// </summary>
    internal virtual OpenXmlElement ElementFor(OpenXmlElement container)
    {
      return Element;
    }

    internal static Entity Wrap(WordDocument document, OpenXmlElement element)
    {
      switch (element)
      {
        case Paragraph paragraph: return new WParagraph(document, paragraph);
        case Table table: return new WTable(document, table);
        case W.BookmarkStart start: return new BookmarkStart(document, start);
        case W.BookmarkEnd end: return new BookmarkEnd(document, end);
        case Run run: return run.GetFirstChild<W.Break>() != null ? new Break(document, run) : (Entity)new WTextRange(document, run);
        case TableCell cell: return new WTableCell(document, cell);
        case Body _:
        case Header _:
        case Footer _: return new WTextBody(document, element);
        // Elements of any other kind, such as hyperlinks, content controls or simple fields, come
        // back as null, where DocIO has an entity class for each of them.
        default: return null;
      }
    }
  }

  public abstract class ParagraphItem : Entity
  {
    internal ParagraphItem(WordDocument document, OpenXmlElement element) : base(document, element)
    {
    }

    public WParagraph OwnerParagraph => Wrap(Document, Element.Ancestors<Paragraph>().FirstOrDefault()) as WParagraph;
  }

  public abstract class TextBodyItem : Entity
  {
    internal TextBodyItem(WordDocument document, OpenXmlElement element) : base(document, element)
    {
    }

    public abstract EntityType EntityType { get; }
  }

  /// <summary>
  /// A live view of the children that items() gives; new entities go into container.
  /// </summary>
  public class EntityCollection : IEnumerable
  {
    internal readonly WordDocument Document;
    private readonly OpenXmlElement container;
    private readonly Func<List<OpenXmlElement>> items;

    internal EntityCollection(WordDocument document, OpenXmlElement container, Func<List<OpenXmlElement>> items)
    {
      Document = document;
      this.container = container;
      this.items = items;
    }

    public int Count => items().Count;
    public Entity this[int index] => Entity.Wrap(Document, items()[index]);

    public int IndexOf(Entity entity)
    {
      return items().IndexOf(entity.Element);
    }

    public void RemoveAt(int index)
    {
      items()[index].Remove();
    }

    public void Insert(int index, Entity entity)
    {
      List<OpenXmlElement> list = items();
      OpenXmlElement element = entity.ElementFor(container);
      if (index < list.Count)
      {
        list[index].InsertBeforeSelf(element);
      }
      else if (list.Count > 0)
      {
        list[list.Count - 1].InsertAfterSelf(element);
      }
      else
      {
        container.AppendChild(element);
      }
    }

    public void Add(Entity entity)
    {
      Insert(Count, entity);
    }

    public IEnumerator GetEnumerator()
    {
      for (int i = 0; i < Count; i++)
      {
        yield return this[i];
      }
    }
  }

  public class BodyItemCollection : EntityCollection
  {
    internal BodyItemCollection(WordDocument document, OpenXmlElement container, Func<List<OpenXmlElement>> items) : base(document, container, items)
    {
    }

    public new TextBodyItem this[int index] => (TextBodyItem)base[index];
  }

  public class ParagraphItemCollection : EntityCollection
  {
    internal ParagraphItemCollection(WordDocument document, OpenXmlElement container, Func<List<OpenXmlElement>> items) : base(document, container, items)
    {
    }

    public new ParagraphItem this[int index] => base[index] as ParagraphItem;
  }

  public class WParagraphCollection : EntityCollection
  {
    internal WParagraphCollection(WordDocument document, OpenXmlElement container, Func<List<OpenXmlElement>> items) : base(document, container, items)
    {
    }

    public new WParagraph this[int index] => (WParagraph)base[index];
  }

  public class WTextBody : Entity
  {
    private readonly Func<List<OpenXmlElement>> items;

    internal WTextBody(WordDocument document, OpenXmlElement element, Func<IEnumerable<OpenXmlElement>> children = null) : base(document, element)
    {
      items = () => (children != null ? children() : element.ChildElements).Where(e => e is Paragraph || e is Table).ToList();
    }

    public BodyItemCollection ChildEntities => new BodyItemCollection(Document, Element, items);
    public WParagraphCollection Paragraphs => new WParagraphCollection(Document, Element, () => items().OfType<Paragraph>().Cast<OpenXmlElement>().ToList());
    public IWParagraph LastParagraph => Paragraphs.Count == 0 ? null : Paragraphs[Paragraphs.Count - 1];

    /// <summary>
    /// Legacy form fields: a field whose begin marker carries form-field data with a name.
    /// </summary>
    public IEnumerable<WFormField> FormFields => items().SelectMany(e => e.Descendants<FormFieldData>()).Where(f => f.GetFirstChild<FormFieldName>() != null).Select(f => new WFormField((Run)f.Parent.Parent)).ToList();

    public IWParagraph AddParagraph()
    {
      return new WParagraph(Document, Element.AppendChild(new Paragraph()));
    }
  }

  public class WTableCell : WTextBody
  {
    internal WTableCell(WordDocument document, TableCell cell) : base(document, cell)
    {
    }
  }

  public class WTableRow
  {
    private readonly WordDocument document;
    private readonly TableRow row;

    internal WTableRow(WordDocument document, TableRow row)
    {
      this.document = document;
      this.row = row;
    }

    public IEnumerable<WTableCell> Cells => row.Elements<TableCell>().Select(c => new WTableCell(document, c)).ToList();
  }

  public class WTable : TextBodyItem
  {
    internal WTable(WordDocument document, Table table) : base(document, table)
    {
    }

    public override EntityType EntityType => EntityType.Table;
    public IEnumerable<WTableRow> Rows => Element.Elements<TableRow>().Select(r => new WTableRow(Document, r)).ToList();
  }

  public interface IWParagraph
  {
    ParagraphItemCollection Items { get; }
    ParagraphItemCollection ChildEntities { get; }
    WTextRange AppendText(string text);
    Break AppendBreak(BreakType type);
    WPicture AppendPicture(System.Drawing.Image image);
  }

  public class WParagraph : TextBodyItem, IWParagraph
  {
    public WParagraph(WordDocument document) : base(document, new Paragraph())
    {
    }

    internal WParagraph(WordDocument document, Paragraph paragraph) : base(document, paragraph)
    {
    }

    public override EntityType EntityType => EntityType.Paragraph;
    public ParagraphItemCollection Items => new ParagraphItemCollection(Document, Element, () => Element.ChildElements.Where(c => !(c is ParagraphProperties)).ToList());
    public ParagraphItemCollection ChildEntities => Items;
    public WTextBody OwnerTextBody => Wrap(Document, Element.Parent) as WTextBody;

    public WTextRange AppendText(string text)
    {
      Run run = Element.AppendChild(new Run());
      Syncfusion.OpenXmlText.SetText(run, text);
      return new WTextRange(Document, run);
    }

    public Break AppendBreak(BreakType type)
    {
      return new Break(Document, Element.AppendChild(new Run(new W.Break { Type = type == BreakType.PageBreak ? BreakValues.Page : BreakValues.TextWrapping })));
    }

    public WPicture AppendPicture(System.Drawing.Image image)
    {
      WPicture picture = new WPicture(Document);
      picture.LoadImage(image);
      Items.Add(picture);
      return picture;
    }

    public int Replace(string given, string replace, bool caseSensitive, bool wholeWord)
    {
      List<OpenXmlElement> runs = Syncfusion.OpenXmlText.Find(new[] { Element }, given, caseSensitive, wholeWord);
      runs.ForEach(r => Syncfusion.OpenXmlText.SetText(r, replace));
      return runs.Count;
    }
  }

  public class WTextRange : ParagraphItem
  {
    internal WTextRange(WordDocument document, OpenXmlElement run) : base(document, run)
    {
    }

    public string Text
    {
      set { Syncfusion.OpenXmlText.SetText(Element, value); }
    }
  }

  public class Break : ParagraphItem
  {
    internal Break(WordDocument document, Run run) : base(document, run)
    {
    }

    /// <summary>
    /// A column break reads as LineBreak here, where DocIO reports it as ColumnBreak.
    /// </summary>
    public BreakType BreakType => Element.GetFirstChild<W.Break>().Type?.Value == BreakValues.Page ? BreakType.PageBreak : BreakType.LineBreak;
  }

  public class BookmarkStart : ParagraphItem
  {
    public BookmarkStart(WordDocument document, string name) : base(document, new W.BookmarkStart { Name = name, Id = document.BookmarkId(name) })
    {
    }

    internal BookmarkStart(WordDocument document, W.BookmarkStart start) : base(document, start)
    {
    }
  }

  public class BookmarkEnd : ParagraphItem
  {
    public BookmarkEnd(WordDocument document, string name) : base(document, new W.BookmarkEnd { Id = document.BookmarkId(name) })
    {
    }

    internal BookmarkEnd(WordDocument document, W.BookmarkEnd end) : base(document, end)
    {
    }
  }

  public class Bookmark
  {
    public BookmarkStart BookmarkStart { get; internal set; }
    public BookmarkEnd BookmarkEnd { get; internal set; }
  }

  public class BookmarkCollection
  {
    private readonly WordDocument document;

    internal BookmarkCollection(WordDocument document)
    {
      this.document = document;
    }

    /// <summary>
    /// Gives null when there is no such bookmark.
    /// </summary>
    public Bookmark FindByName(string name)
    {
      W.BookmarkStart start = document.Body.Descendants<W.BookmarkStart>().FirstOrDefault(b => b.Name == name);
      W.BookmarkEnd end = start == null ? null : document.Body.Descendants<W.BookmarkEnd>().FirstOrDefault(b => b.Id.Value == start.Id.Value);
      return start == null ? null : new Bookmark { BookmarkStart = new BookmarkStart(document, start), BookmarkEnd = end == null ? null : new BookmarkEnd(document, end) };
    }

    /// <summary>
    /// Removes the markers; the content between them stays.
    /// </summary>
    public void Remove(Bookmark bookmark)
    {
      bookmark.BookmarkStart.Element.Remove();
      bookmark.BookmarkEnd?.Element.Remove();
    }
  }

  public class WFormField
  {
    private readonly Run begin;

    internal WFormField(Run begin)
    {
      this.begin = begin;
    }

    public string Name => begin.Descendants<FormFieldName>().First().Val;

    /// <summary>
    /// The field's result: the runs between its separate and its end marker.
    /// </summary>
    public string Text
    {
      set { SetResult(begin, value); }
    }

    internal static void SetResult(Run begin, string value)
    {
      List<Run> result = new List<Run>();
      Run separate = null;
      foreach (Run run in begin.ElementsAfter().OfType<Run>())
      {
        FieldChar mark = run.GetFirstChild<FieldChar>();
        if (mark != null && mark.FieldCharType == FieldCharValues.End)
        {
          break;
        }
        if (mark != null && mark.FieldCharType == FieldCharValues.Separate)
        {
          separate = run;
        }
        else if (separate != null)
        {
          result.Add(run);
        }
      }
      if (separate == null)
      {
        return;
      }
      if (result.Count == 0)
      {
        result.Add(separate.InsertAfterSelf(new Run()));
      }
      Syncfusion.OpenXmlText.SetText(result[0], value);
      result.Skip(1).ToList().ForEach(r => r.Remove());
    }
  }

  public class TextSelection
  {
    private readonly WTextRange range;

    internal TextSelection(WTextRange range)
    {
      this.range = range;
    }

    public WTextRange GetAsOneRange()
    {
      return range;
    }
  }

  public class TextBodyPart
  {
    public List<TextBodyItem> BodyItems { get; } = new List<TextBodyItem>();
  }

  public class WPicture : ParagraphItem
  {
    private byte[] png;

    public WPicture(WordDocument document) : base(document, null)
    {
    }

    public float Height { get; set; }
    public float Width { get; set; }
    public float VerticalPosition { get; set; }
    public float HorizontalPosition { get; set; }
    public float Rotation { get; set; }
    public HorizontalOrigin HorizontalOrigin { get; set; }
    public VerticalOrigin VerticalOrigin { get; set; }
    public TextWrappingStyle TextWrappingStyle { get; set; }
    public TextWrappingType TextWrappingType { get; set; }

    public void LoadImage(System.Drawing.Image image)
    {
      MemoryStream stream = new MemoryStream();
      image.Save(stream, ImageFormat.Png);
      png = stream.ToArray();
      Width = image.Width * 72f / image.HorizontalResolution;
      Height = image.Height * 72f / image.VerticalResolution;
    }

    /// <summary>
    /// A copy that has no owner yet.
    /// </summary>
    public Entity Clone()
    {
      WPicture clone = (WPicture)MemberwiseClone();
      clone.Element = null;
      return clone;
    }

    /// <summary>
    /// A picture has one owner: the first addition writes its drawing, with the image in the part
    /// that holds container, and a second addition throws, as any element already in the tree does.
    /// </summary>
    internal override OpenXmlElement ElementFor(OpenXmlElement container)
    {
      if (Element != null)
      {
        throw new InvalidOperationException("The picture already has an owner.");
      }
      OpenXmlPartRootElement root = container as OpenXmlPartRootElement ?? container.Ancestors<OpenXmlPartRootElement>().FirstOrDefault();
      OpenXmlPart part = root?.OpenXmlPart ?? Document.Package.MainDocumentPart;
      ImagePart image = part is HeaderPart header ? header.AddImagePart(ImagePartType.Png) : part is FooterPart footer ? footer.AddImagePart(ImagePartType.Png) : ((MainDocumentPart)part).AddImagePart(ImagePartType.Png);
      image.FeedData(new MemoryStream(png));
      int id = Document.Body.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties>().Count() + 1;
      string extent = string.Format("cx=\"{0}\" cy=\"{1}\"", (long)(Width * 12700), (long)(Height * 12700));
      string graphic = string.Format("<wp:docPr id=\"{0}\" name=\"Bild {0}\"/><a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:pic><pic:nvPicPr><pic:cNvPr id=\"0\" name=\"image.png\"/><pic:cNvPicPr/></pic:nvPicPr><pic:blipFill><a:blip r:embed=\"{1}\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill><pic:spPr><a:xfrm rot=\"{2}\"><a:off x=\"0\" y=\"0\"/><a:ext {3}/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr></pic:pic></a:graphicData></a:graphic>", id, part.GetIdOfPart(image), (int)(Rotation * 60000), extent);
      string drawing = TextWrappingStyle == TextWrappingStyle.Inline
        ? string.Format("<wp:inline><wp:extent {0}/>{1}</wp:inline>", extent, graphic)
        : string.Format("<wp:anchor simplePos=\"0\" relativeHeight=\"{0}\" behindDoc=\"0\" locked=\"0\" layoutInCell=\"1\" allowOverlap=\"1\"><wp:simplePos x=\"0\" y=\"0\"/><wp:positionH relativeFrom=\"{1}\"><wp:posOffset>{2}</wp:posOffset></wp:positionH><wp:positionV relativeFrom=\"{3}\"><wp:posOffset>{4}</wp:posOffset></wp:positionV><wp:extent {5}/><wp:wrapSquare wrapText=\"{6}\"/>{7}</wp:anchor>",
          id, HorizontalOrigin.ToString().ToLower(), (long)(HorizontalPosition * 12700), VerticalOrigin.ToString().ToLower(), (long)(VerticalPosition * 12700), extent, TextWrappingType.ToString().ToLower(), graphic);
      return Element = new Run(new Drawing("<w:drawing xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">" + drawing + "</w:drawing>"));
    }
  }

  public interface IWSection
  {
    WTextBody Body { get; }
    WParagraphCollection Paragraphs { get; }
  }

  /// <summary>
  /// A section is the run of body elements that ends at its section properties. A clone is
  /// detached and carries copies of them.
  /// </summary>
  public class WSection : Entity, IWSection
  {
    private List<OpenXmlElement> copies;

    internal WSection(WordDocument document, SectionProperties properties) : base(document, properties)
    {
    }

    internal List<OpenXmlElement> Elements()
    {
      if (copies != null)
      {
        return copies;
      }
      List<OpenXmlElement> list = new List<OpenXmlElement>();
      foreach (OpenXmlElement element in Document.Body.ChildElements)
      {
        if (element == Element)
        {
          break;
        }
        if (element is SectionProperties)
        {
          continue;
        }
        list.Add(element);
        SectionProperties end = (element as Paragraph)?.ParagraphProperties?.SectionProperties;
        if (end == Element)
        {
          break;
        }
        if (end != null)
        {
          list = new List<OpenXmlElement>();
        }
      }
      return list;
    }

    internal IEnumerable<string> Lines()
    {
      return Elements().SelectMany(e => e is Paragraph ? new[] { e } : e.Descendants<Paragraph>().ToArray<OpenXmlElement>()).Select(Syncfusion.OpenXmlText.Text);
    }

    public WTextBody Body => new WTextBody(Document, Document.Body, Elements);
    public WParagraphCollection Paragraphs => Body.Paragraphs;
    public IEnumerable ChildEntities => new[] { Body };
    public WHeadersFooters HeadersFooters => new WHeadersFooters(Document, (SectionProperties)Element);

    /// <summary>
    /// The copy leaves out header and footer references, which point into this document.
    /// </summary>
    public WSection Clone()
    {
      // Unlike DocIO, whose cloned section keeps copies of its headers and footers, this clone
      // ends up with no headers or footers of its own.
      WSection clone = new WSection(Document, (SectionProperties)Element.CloneNode(true));
      clone.copies = Elements().Select(e => e.CloneNode(true)).ToList();
      clone.copies.SelectMany(e => e.Descendants<SectionProperties>()).ToList().ForEach(s => s.Remove());
      clone.Element.RemoveAllChildren<HeaderReference>();
      clone.Element.RemoveAllChildren<FooterReference>();
      return clone;
    }
  }

  public class WSectionCollection : IEnumerable
  {
    private readonly WordDocument document;

    internal WSectionCollection(WordDocument document)
    {
      this.document = document;
    }

    private List<SectionProperties> All()
    {
      return document.Body.ChildElements.Select(e => e as SectionProperties ?? (e as Paragraph)?.ParagraphProperties?.SectionProperties).Where(s => s != null).ToList();
    }

    public int Count => All().Count;
    public WSection this[int index] => new WSection(document, All()[index]);

    public IEnumerator GetEnumerator()
    {
      for (int i = 0; i < Count; i++)
      {
        yield return this[i];
      }
    }

    public void Add(IWSection section)
    {
      WSection added = (WSection)section;
      Body body = document.Body;
      SectionProperties last = body.GetFirstChild<SectionProperties>();
      if (last != null)
      {
        Paragraph end = last.PreviousSibling() as Paragraph;
        if (end == null || end.ParagraphProperties?.SectionProperties != null)
        {
          end = last.InsertBeforeSelf(new Paragraph());
        }
        last.Remove();
        (end.ParagraphProperties ?? end.PrependChild(new ParagraphProperties())).AppendChild(last);
      }
      foreach (OpenXmlElement element in added.Elements())
      {
        body.AppendChild(element.CloneNode(true));
      }
      body.AppendChild(added.Element.CloneNode(true));
    }

    public void RemoveAt(int index)
    {
      WSection section = this[index];
      section.Elements().ForEach(e => e.Remove());
      if (section.Element.Parent is Body)
      {
        section.Element.Remove();
        SectionProperties previous = All().LastOrDefault();
        if (previous != null)
        {
          previous.Remove();
          document.Body.AppendChild(previous);
        }
      }
    }
  }

  public class WHeadersFooters
  {
    private readonly WordDocument document;
    private readonly SectionProperties section;

    internal WHeadersFooters(WordDocument document, SectionProperties section)
    {
      this.document = document;
      this.section = section;
    }

    public WTextBody Header => Get(true, HeaderFooterValues.Default);
    public WTextBody Footer => Get(false, HeaderFooterValues.Default);
    public WTextBody FirstPageFooter => Get(false, HeaderFooterValues.First);

    private WTextBody Get(bool header, HeaderFooterValues type)
    {
      MainDocumentPart main = document.Package.MainDocumentPart;
      HeaderFooterReferenceType reference = section.Elements<HeaderFooterReferenceType>().FirstOrDefault(r => r.Type == type && r is HeaderReference == header);
      if (reference != null)
      {
        OpenXmlPart part = main.GetPartById(reference.Id);
        return new WTextBody(document, header ? (OpenXmlElement)((HeaderPart)part).Header : ((FooterPart)part).Footer);
      }
      if (header)
      {
        HeaderPart part = main.AddNewPart<HeaderPart>();
        part.Header = new Header();
        section.PrependChild(new HeaderReference { Type = type, Id = main.GetIdOfPart(part) });
        return new WTextBody(document, part.Header);
      }
      FooterPart footer = main.AddNewPart<FooterPart>();
      footer.Footer = new Footer();
      section.PrependChild(new FooterReference { Type = type, Id = main.GetIdOfPart(footer) });
      return new WTextBody(document, footer.Footer);
    }
  }

  /// <summary>
  /// Finds, replaces and inserts at a bookmark. The position is just after its start marker.
  /// </summary>
  public class BookmarksNavigator
  {
    private readonly WordDocument document;
    private Bookmark current;

    public BookmarksNavigator(WordDocument document)
    {
      this.document = document;
    }

    public void MoveToBookmark(string name)
    {
      current = document.Bookmarks.FindByName(name) ?? throw new ArgumentException("Bookmark not found: " + name);
    }

    private OpenXmlElement Start => current.BookmarkStart.Element;
    private OpenXmlElement End => current.BookmarkEnd.Element;

    public void InsertText(string text)
    {
      Run run = new Run();
      Syncfusion.OpenXmlText.SetText(run, text);
      Start.InsertAfterSelf(run);
    }

    /// <summary>
    /// Splits the paragraph at the bookmark and puts the new paragraph between the two halves.
    /// </summary>
    public void InsertParagraph(IWParagraph paragraph)
    {
      SplitAtStart().InsertAfterSelf(((WParagraph)paragraph).Element);
    }

    private Paragraph SplitAtStart()
    {
      Paragraph first = Start.Ancestors<Paragraph>().First();
      Paragraph second = first.InsertAfterSelf(new Paragraph());
      if (first.ParagraphProperties != null)
      {
        second.AppendChild(first.ParagraphProperties.CloneNode(true));
        first.ParagraphProperties.SectionProperties?.Remove();
      }
      foreach (OpenXmlElement element in Start.ElementsAfter().ToList())
      {
        element.Remove();
        second.AppendChild(element);
      }
      return first;
    }

    /// <summary>
    /// The elements between the start and the end marker, which may lie in different paragraphs
    /// of one text body; bookmark markers are kept.
    /// </summary>
    private void RemoveContent(out RunProperties format)
    {
      Paragraph first = Start.Ancestors<Paragraph>().First();
      Paragraph last = End.Ancestors<Paragraph>().First();
      List<OpenXmlElement> removed = Start.ElementsAfter().Where(e => first != last || End.ElementsBefore().Contains(e)).ToList();
      if (first != last)
      {
        removed.AddRange(first.ElementsAfter().TakeWhile(e => e != last));
        removed.AddRange(End.ElementsBefore().Where(e => !(e is ParagraphProperties)));
      }
      format = removed.SelectMany(e => e.Descendants<RunProperties>()).FirstOrDefault()?.CloneNode(true) as RunProperties;
      removed.Where(e => !(e is W.BookmarkStart || e is W.BookmarkEnd)).ToList().ForEach(e => e.Remove());
      if (first != last)
      {
        foreach (OpenXmlElement element in last.ChildElements.Where(e => !(e is ParagraphProperties)).ToList())
        {
          element.Remove();
          first.AppendChild(element);
        }
        last.Remove();
      }
    }

    public void ReplaceBookmarkContent(string text, bool saveFormatting)
    {
      RemoveContent(out RunProperties format);
      Run run = new Run();
      if (saveFormatting && format != null)
      {
        run.AppendChild(format);
      }
      Syncfusion.OpenXmlText.SetText(run, text);
      Start.InsertAfterSelf(run);
    }

    public TextBodyPart GetBookmarkContent()
    {
      TextBodyPart part = new TextBodyPart();
      Paragraph first = Start.Ancestors<Paragraph>().First();
      Paragraph last = End.Ancestors<Paragraph>().First();
      Paragraph inline = new Paragraph(Start.ElementsAfter().Where(e => first != last || End.ElementsBefore().Contains(e)).Select(e => e.CloneNode(true)));
      part.BodyItems.Add(new WParagraph(document, inline));
      if (first != last)
      {
        part.BodyItems.AddRange(first.ElementsAfter().TakeWhile(e => e != last).Select(e => (TextBodyItem)Entity.Wrap(document, e.CloneNode(true))));
        part.BodyItems.Add(new WParagraph(document, new Paragraph(End.ElementsBefore().Where(e => !(e is ParagraphProperties)).Select(e => e.CloneNode(true)))));
      }
      return part;
    }

    /// <summary>
    /// The first item's content goes in at the bookmark; further items follow as paragraphs.
    /// </summary>
    public void ReplaceBookmarkContent(TextBodyPart part)
    {
      RemoveContent(out RunProperties format);
      List<OpenXmlElement> items = part.BodyItems.Select(i => i.Element.CloneNode(true)).ToList();
      Paragraph rest = items.Count > 1 ? (Paragraph)SplitAtStart().NextSibling() : null;
      OpenXmlElement position = Start;
      foreach (OpenXmlElement element in items[0].ChildElements.Where(e => !(e is ParagraphProperties || e is W.BookmarkStart || e is W.BookmarkEnd)).ToList())
      {
        element.Remove();
        position = position.InsertAfterSelf(element);
      }
      OpenXmlElement after = Start.Ancestors<Paragraph>().First();
      foreach (OpenXmlElement element in items.Skip(1))
      {
        after = after.InsertAfterSelf(element);
      }
      if (rest != null)
      {
        foreach (OpenXmlElement element in rest.ChildElements.Where(e => !(e is ParagraphProperties)).ToList())
        {
          element.Remove();
          after.AppendChild(element);
        }
        rest.Remove();
      }
    }
  }
}
