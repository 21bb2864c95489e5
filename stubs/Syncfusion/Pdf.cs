// Stand-in for Syncfusion.Pdf and its two converters (Syncfusion is not served). Loading and merging
// hand on to PdfPig. The converters are renderers, so they are plain: one page per Word section
// or worksheet holding its text, drawn with DejaVu Sans so that umlauts come out.
using Syncfusion.DocIO.DLS;
using Syncfusion.Pdf;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Writer;

namespace Syncfusion.Pdf
{
  public class PdfDocument : IDisposable
  {
    internal byte[] Data;

    public PdfDocument()
    {
    }

    internal PdfDocument(IEnumerable<IEnumerable<string>> pages)
    {
      PdfDocumentBuilder builder = new PdfDocumentBuilder();
      PdfDocumentBuilder.AddedFont font = builder.AddTrueTypeFont(File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"));
      foreach (IEnumerable<string> lines in pages)
      {
        PdfPageBuilder page = builder.AddPage(PageSize.A4);
        double y = 800;
        foreach (string line in lines)
        {
          string text = new string(line.Select(c => char.IsControl(c) ? ' ' : c).ToArray());
          if (text.Trim() != "")
          {
            page.AddText(text, 10, new PdfPoint(40, y), font);
          }
          y -= 14;
        }
      }
      Data = builder.Build();
    }

    public void Save(Stream stream)
    {
      stream.Write(Data, 0, Data.Length);
    }

    public void Save(string path)
    {
      File.WriteAllBytes(path, Data);
    }

    public static void Merge(PdfDocument destination, params Stream[] sources)
    {
      destination.Data = PdfMerger.Merge(sources.Select(s => { MemoryStream copy = new MemoryStream(); s.Position = 0; s.CopyTo(copy); return copy.ToArray(); }).ToList());
    }

    /// <summary>
    /// Does nothing in this stub, unlike Syncfusion, whose Dispose releases the document's
    /// resources.
    /// </summary>
    public void Dispose()
    {
    }
  }
}

namespace Syncfusion.Pdf.Parsing
{
  public class PdfLoadedDocument
  {
    private readonly UglyToad.PdfPig.PdfDocument document;

    /// <summary>
    /// Throws for data that is not a PDF.
    /// </summary>
    public PdfLoadedDocument(byte[] data)
    {
      document = UglyToad.PdfPig.PdfDocument.Open(data);
    }

    /// <summary>
    /// The argument is ignored in this stub, and the PdfPig document is always disposed.
    /// </summary>
    public void Close(bool completely)
    {
      document.Dispose();
    }
  }
}

namespace Syncfusion.DocToPDFConverter
{
  public class DocToPDFConverterSettings
  {
    public bool EmbedFonts { get; set; }
    public bool UpdateDocumentFields { get; set; }
    public bool EnableAlternateChunks { get; set; }
    public bool AutoDetectComplexScript { get; set; }
  }

  public class DocToPDFConverter : IDisposable
  {
    public DocToPDFConverterSettings Settings { get; } = new DocToPDFConverterSettings();

    /// <summary>
    /// The settings are ignored in this stub, unlike Syncfusion, which honours them; text is always
    /// drawn in DejaVu Sans.
    /// </summary>
    public PdfDocument ConvertToPDF(WordDocument document)
    {
      return new PdfDocument(document.Sections.Cast<WSection>().Select(s => s.Lines()).ToList());
    }

    public void Dispose()
    {
    }
  }
}

namespace Syncfusion.ExcelToPdfConverter
{
  public class ExcelToPdfConverterSettings
  {
    public bool EmbedFonts { get; set; }
  }

  public class ExcelToPdfConverter
  {
    private readonly IWorkbook workbook;

    public ExcelToPdfConverter(IWorkbook workbook)
    {
      this.workbook = workbook;
    }

    /// <summary>
    /// The settings argument is ignored in this stub.
    /// </summary>
    public PdfDocument Convert(ExcelToPdfConverterSettings settings)
    {
      return new PdfDocument(((Workbook)workbook).Book.Worksheets.Select(w => w.RowsUsed().Select(r => string.Join("  ", r.CellsUsed().Select(c => c.GetFormattedString())))).ToList());
    }
  }
}
