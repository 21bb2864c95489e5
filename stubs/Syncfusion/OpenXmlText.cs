// Stand-in helpers shared by the Word and PowerPoint stand-ins (Syncfusion is not served): text
// search over the runs of a paragraph and the custom document properties of an Open XML package.
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.CustomProperties;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.VariantTypes;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Syncfusion
{
  internal static class OpenXmlText
  {
    internal static List<OpenXmlLeafTextElement> Texts(OpenXmlElement paragraph)
    {
      return paragraph.Descendants<OpenXmlLeafTextElement>().Where(t => t.LocalName == "t").ToList();
    }

    internal static string Text(OpenXmlElement element)
    {
      return string.Concat(Texts(element).Select(t => t.Text));
    }

    /// <summary>
    /// Sets the text of a run (w:r or a:r): the first text element gets it, the others go.
    /// </summary>
    internal static void SetText(OpenXmlElement run, string value)
    {
      List<OpenXmlLeafTextElement> texts = run.Elements<OpenXmlLeafTextElement>().Where(t => t.LocalName == "t").ToList();
      if (texts.Count == 0)
      {
        texts.Add(run.AppendChild(new DocumentFormat.OpenXml.Wordprocessing.Text()));
      }
      SetLeaf(texts[0], value ?? "");
      texts.Skip(1).ToList().ForEach(t => t.Remove());
    }

    private static void SetLeaf(OpenXmlLeafTextElement text, string value)
    {
      text.Text = value;
      if (text is DocumentFormat.OpenXml.Wordprocessing.Text wordText)
      {
        wordText.Space = SpaceProcessingModeValues.Preserve;
      }
    }

    /// <summary>
    /// Finds every match in the paragraphs and makes each one a run of its own, so that a match
    /// that spans several runs of a paragraph can be replaced as one. Returns those runs.
    /// </summary>
    internal static List<OpenXmlElement> Find(IEnumerable<OpenXmlElement> paragraphs, string given, bool caseSensitive, bool wholeWord)
    {
      string bound = wholeWord ? @"(?<!\w)" : "";
      Regex regex = new Regex(bound + Regex.Escape(given) + (wholeWord ? @"(?!\w)" : ""), caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
      List<OpenXmlElement> runs = new List<OpenXmlElement>();
      foreach (OpenXmlElement paragraph in paragraphs.ToList())
      {
        foreach (Match match in regex.Matches(Text(paragraph)))
        {
          Split(paragraph, match.Index);
          Split(paragraph, match.Index + match.Length);
          List<OpenXmlElement> matched = new List<OpenXmlElement>();
          int position = 0;
          foreach (OpenXmlLeafTextElement text in Texts(paragraph))
          {
            if (position >= match.Index && position < match.Index + match.Length && !matched.Contains(text.Parent))
            {
              matched.Add(text.Parent);
            }
            position += text.Text.Length;
          }
          SetText(matched[0], match.Value);
          matched.Skip(1).ToList().ForEach(r => r.Remove());
          runs.Add(matched[0]);
        }
      }
      return runs;
    }

    /// <summary>
    /// Splits the run that holds the given text offset of the paragraph into two runs.
    /// </summary>
    private static void Split(OpenXmlElement paragraph, int offset)
    {
      int position = 0;
      foreach (OpenXmlLeafTextElement text in Texts(paragraph))
      {
        string value = text.Text;
        if (offset > position && offset < position + value.Length)
        {
          OpenXmlElement run = text.Parent;
          int index = run.ChildElements.ToList().IndexOf(text);
          OpenXmlElement copy = run.CloneNode(true);
          List<OpenXmlElement> children = copy.ChildElements.ToList();
          children.Take(index).Where(c => c.LocalName != "rPr").ToList().ForEach(c => c.Remove());
          SetLeaf((OpenXmlLeafTextElement)children[index], value.Substring(offset - position));
          text.ElementsAfter().ToList().ForEach(c => c.Remove());
          SetLeaf(text, value.Substring(0, offset - position));
          run.InsertAfterSelf(copy);
          return;
        }
        position += value.Length;
      }
    }
  }

  /// <summary>
  /// Custom document properties (docProps/custom.xml) of a Word or PowerPoint package.
  /// </summary>
  internal static class CustomProperties
  {
    private static Properties Root(OpenXmlPackage package)
    {
      CustomFilePropertiesPart part = package.GetPartsOfType<CustomFilePropertiesPart>().FirstOrDefault() ?? package.AddNewPart<CustomFilePropertiesPart>();
      return part.Properties ?? (part.Properties = new Properties());
    }

    internal static CustomDocumentProperty Get(OpenXmlPackage package, string name)
    {
      return Root(package).Elements<CustomDocumentProperty>().FirstOrDefault(p => p.Name == name);
    }

    internal static void Set(OpenXmlPackage package, string name, string value)
    {
      Properties root = Root(package);
      CustomDocumentProperty property = Get(package, name);
      if (property == null)
      {
        int id = root.Elements<CustomDocumentProperty>().Select(p => (int)p.PropertyId.Value).DefaultIfEmpty(1).Max() + 1;
        property = root.AppendChild(new CustomDocumentProperty { FormatId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}", PropertyId = id, Name = name });
      }
      property.RemoveAllChildren();
      property.AppendChild(new VTLPWSTR(value ?? ""));
    }

    internal static void Remove(OpenXmlPackage package, string name)
    {
      Get(package, name)?.Remove();
    }
  }
}
