// Stand-in for Syncfusion.XlsIO (Syncfusion is not served): the members that DOCGEN calls, handed on
// to ClosedXML. Opening data that is not a workbook throws.
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Syncfusion.XlsIO
{
  public enum ExcelVersion { Xlsx }
  public enum ExcelOpenType { ExcelDefault }

  public class ExcelEngine : IDisposable
  {
    public IApplication Excel { get; } = new Application();

    /// <summary>
    /// Does nothing in this stub, unlike Syncfusion, where disposing the engine releases what it
    /// holds.
    /// </summary>
    public void Dispose()
    {
    }
  }

  public interface IApplication
  {
    Workbooks Workbooks { get; }
    ExcelVersion DefaultVersion { get; set; }
  }

  public interface IWorkbook
  {
    IList<IWorksheet> Worksheets { get; }
    ExcelVersion Version { get; }
    CustomDocumentProperties CustomDocumentProperties { get; }
    void Replace(string oldValue, string newValue);
    void SaveAs(Stream stream);
    void Close();
  }

  public interface IWorksheet
  {
    Range Range { get; }
  }

  internal class Application : IApplication
  {
    public Workbooks Workbooks { get; } = new Workbooks();
    /// <summary>
    /// This value is stored but nothing in this stub reads it.
    /// </summary>
    public ExcelVersion DefaultVersion { get; set; }
  }

  public class Workbooks
  {
    public IWorkbook Open(Stream stream)
    {
      return new Workbook(new XLWorkbook(stream));
    }

    /// <summary>
    /// The open type is ignored in this stub.
    /// </summary>
    public IWorkbook Open(Stream stream, ExcelOpenType type)
    {
      return Open(stream);
    }
  }

  internal class Workbook : IWorkbook
  {
    internal readonly XLWorkbook Book;

    internal Workbook(XLWorkbook book)
    {
      Book = book;
    }

    /// <summary>
    /// Counted from 0.
    /// </summary>
    public IList<IWorksheet> Worksheets => Book.Worksheets.Select(w => (IWorksheet)new Worksheet(w)).ToList();
    /// <summary>
    /// This is always Xlsx in this stub, whatever the format of the opened file.
    /// </summary>
    public ExcelVersion Version => ExcelVersion.Xlsx;
    public CustomDocumentProperties CustomDocumentProperties => new CustomDocumentProperties(Book);

    public void Replace(string oldValue, string newValue)
    {
      foreach (IXLCell cell in Book.Worksheets.SelectMany(w => w.CellsUsed(c => c.DataType == XLDataType.Text && c.GetString().Contains(oldValue))))
      {
        cell.Value = cell.GetString().Replace(oldValue, newValue);
      }
    }

    public void SaveAs(Stream stream)
    {
      Book.SaveAs(stream);
    }

    public void Close()
    {
      Book.Dispose();
    }
  }

  internal class Worksheet : IWorksheet
  {
    private readonly IXLWorksheet sheet;

    internal Worksheet(IXLWorksheet sheet)
    {
      this.sheet = sheet;
    }

    public Range Range => new Range(sheet, null);
  }

  public class Range
  {
    private readonly IXLWorksheet sheet;
    private readonly IXLRange range;

    internal Range(IXLWorksheet sheet, IXLRange range)
    {
      this.sheet = sheet;
      this.range = range;
    }

    /// <summary>
    /// An address or a defined name; throws when it does not resolve.
    /// </summary>
    public Range this[string name] => new Range(sheet, sheet.Range(name));
    public Range this[int row, int column] => new Range(sheet, sheet.Cell(row, column).AsRange());

    /// <summary>
    /// This stub only lets Text be set, unlike Syncfusion, where a range's Text can also be read.
    /// </summary>
    public string Text
    {
      set { range.Value = value; }
    }

    /// <summary>
    /// This stub only lets Value be read, unlike Syncfusion, where a range's Value can also be set.
    /// </summary>
    public string Value => range.FirstCell().GetFormattedString();
  }

  public class CustomDocumentProperties
  {
    private readonly XLWorkbook book;

    internal CustomDocumentProperties(XLWorkbook book)
    {
      this.book = book;
    }

    /// <summary>
    /// A property that does not exist yet is added when its text is set.
    /// </summary>
    public CustomDocumentProperty this[string name] => new CustomDocumentProperty(book, name);

    public void Remove(string name)
    {
      book.CustomProperties.Delete(name);
    }
  }

  public class CustomDocumentProperty
  {
    private readonly XLWorkbook book;
    private readonly string name;

    internal CustomDocumentProperty(XLWorkbook book, string name)
    {
      this.book = book;
      this.name = name;
    }

    public string Text
    {
      set
      {
        book.CustomProperties.Delete(name);
        book.CustomProperties.Add(name, value);
      }
    }
  }
}
