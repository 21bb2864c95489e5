/*
 * Replaces text across one body item, recursing through table rows and cells so that paragraphs in
 * cells, including those in nested tables, are reached.
 */
using Syncfusion.DocIO.DLS;

namespace DOCGEN.Klassen
{
    public partial class SyncFWord
    {
        /// <summary>
        /// Replaces the text in a paragraph, or in every paragraph of a table's cells.
        /// </summary>
        private static void IterateTextBody(TextBodyItem bodyItem, string textToFind, string textToReplace)
        {
            // The Replace call is case-sensitive and does not require whole words. Items that are
            // neither paragraphs nor tables are left untouched.
            if (bodyItem is WParagraph)
            {
                (bodyItem as WParagraph).Replace(textToFind, textToReplace, true, false);
            }
            else if (bodyItem is WTable)
            {
                foreach (WTableRow row in (bodyItem as WTable).Rows)
                {
                    foreach (WTableCell cell in row.Cells)
                    {
                        foreach (TextBodyItem item in cell.ChildEntities)
                        {
                            IterateTextBody(item, textToFind, textToReplace);
                        }
                    }
                }
            }
        }
    }
}
