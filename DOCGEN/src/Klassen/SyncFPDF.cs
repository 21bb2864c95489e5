/*
 * Declares an empty PDF helper class with only a parameterless constructor.
 */
namespace DOCGEN.Klassen
{
  public class SyncFPDF
  {
    public SyncFPDF()
    {
    }
  }
}
