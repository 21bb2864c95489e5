/*
 * Copies a presentation file to destfile with one custom document property set to value and every
 * "{property}" text replaced by it. The presentation is opened by path; the separate stream on the
 * same file is only closed again.
 */
using Syncfusion.Presentation;
using System.IO;

namespace DOCGEN.Klassen
{
  public class SyncFPowerPoint
  {
    public bool create_nativ(string property, string value, string base64, string originalfile, string destfile)
    {
      FileStream inputStream = new FileStream(originalfile, FileMode.Open, FileAccess.Read);
      IPresentation presentation = Syncfusion.Presentation.Presentation.Open(originalfile);

      try
      {
        presentation.CustomDocumentProperties.Add(property);
        presentation.CustomDocumentProperties[property].Value = value;
        

      }
      catch
      {
        // If adding or setting the property throws, it is removed, added again and then given the
        // value.
        presentation.CustomDocumentProperties.Remove(property);
        presentation.CustomDocumentProperties.Add(property);
        presentation.CustomDocumentProperties[property].Value = value;
      }

      ////Replace the placeholder for value  
      try
      {
        // Matching ignores letter case and is not limited to whole words. Errors during
        // replacement are swallowed so that the file is still saved.
        foreach (ITextSelection textSelection in presentation.FindAll("{" + property + "}", false, false))
        {
          ITextPart textPart = textSelection.GetAsOneTextPart();
          textPart.Text = value;
        }
      }
      catch { }
      inputStream.Close();
      inputStream.Dispose();
      presentation.Save(destfile);
      presentation.Close();
      return true;
    }
  }
}
