// Stand-in for Microsoft.Office.Interop.Excel: Excel is a host program, so this only opens the
// workbook file (which must exist) and keeps it in the list of open workbooks.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Excel
{
  public class Application
  {
    public Workbooks Workbooks { get; } = new Workbooks();
    public bool Visible { get; set; }
  }

  public class Workbooks : IEnumerable
  {
    private readonly List<Workbook> open = new List<Workbook>();

    public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
    {
      if (!File.Exists(Filename))
      {
        throw new FileNotFoundException("Excel cannot open the file", Filename);
      }
      Workbook workbook = new Workbook { FullName = Path.GetFullPath(Filename) };
      open.Add(workbook);
      return workbook;
    }

    public IEnumerator GetEnumerator()
    {
      return open.GetEnumerator();
    }
  }

  public class Workbook
  {
    public string FullName { get; internal set; }
  }
}
