/*
 * Fills Word templates with Syncfusion DocIO and returns the results as base64 or as saved files.
 * Generate_Word is the main path. It decodes a base64 template and adds a barcode, logo and
 * faktura picture when asked. It then writes each value of clsDocData into bookmarks, bookmark
 * ranges, $$ placeholders and form fields, tidies ZenvoNo paragraphs for facsimile output and
 * applies protection and bookmark macros, before saving in the loaded format and possibly
 * converting to PDF. Signature pictures come either from the caller or from a REST service reached
 * through resturi, with apikey as bearer token. create_nativ works on files instead, and the
 * remaining methods are smaller helpers for splitting, replacing text and fields, and searching.
 */
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Image = System.Drawing.Image;

namespace DOCGEN.Klassen
{
    public partial class SyncFWord
    {
        /// <summary>
        /// Base of the REST service. Request URLs are built by appending "API/..." straight to it,
        /// so it must end with a slash: a base ending in "/" gives ".../API/GetImageAsBase64?...".
        /// </summary>
        public string resturi = "";
        /// <summary>
        /// Sent as "Bearer " + apikey in the Authorization header of every request this class
        /// makes.
        /// </summary>
        public string apikey = "";

        public SyncFWord(string resturi, string apikey)
        {
            this.resturi = resturi;
            this.apikey = apikey;
        }

        /// <summary>
        /// Opens originalfile, stores value as a custom document property named property, writes
        /// value over every case-insensitive whole-word match of "{property}", refreshes fields and
        /// saves to destfile. It returns true whenever it gets to the end; an error while opening
        /// or saving is thrown to the caller instead.
        /// </summary>
        public bool create_nativ(string property, string value, string base64, string originalfile, string destfile)
        {
            WordDocument document = new WordDocument();
            document.Open(originalfile, FormatType.Automatic);
            try
            {
                // If Add throws, the catch removes the property and adds it again, so a name
                // already present ends up holding the new value.
                document.CustomDocumentProperties.Add(property, value);
            }
            catch
            {
                document.CustomDocumentProperties.Remove(property);
                document.CustomDocumentProperties.Add(property, value);
            }
            // Placeholders are the property name in braces, found case-insensitively as whole
            // words; for property "Title", both "{Title}" and "{TITLE}" match.
            TextSelection[] selections = document.FindAll("{" + property + "}", false, true);
            try
            {
                foreach (TextSelection selection in selections)
                {
                    // Each match becomes one text range whose text is set to value; an error on
                    // any match stops the loop for the remaining matches and is ignored.
                    selection.GetAsOneRange().Text = value;
                }
            }
            catch
            {
            }
            Logging.Logging.Debug("Create Native: " + destfile, "Ondoc", "");
            // Fields are recalculated after the property change so that field results in the saved
            // file reflect the new values.
            document.UpdateDocumentFields();
            document.Save(destfile);
            document.Dispose();
            return true;
        }

        /// <summary>
        /// Asks the REST service for a picture scaled to width and height and returns the response
        /// body as text, or "" on failure. For imageid 5, width 100 and height 50 the request goes
        /// to resturi + "API/GetImageAsBase64?imageid=5&amp;ImageWidth=100&amp;ImageHeight=50".
        /// </summary>
        private string get_image(int imageid, int width, int height)
        {
            string url = resturi + "API/GetImageAsBase64?imageid=" + imageid.ToString() + "&ImageWidth=" + width.ToString() + "&ImageHeight=" + height.ToString();
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "GET";
            request.Headers["Authorization"] = "Bearer " + apikey;
            try
            {
                // HttpWebRequest.GetResponse throws WebException for error status codes, so those
                // end in the catch and return "" without logging; the log line below only sees
                // other non-OK answers.
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return new StreamReader(response.GetResponseStream()).ReadToEnd();
                    }
                    Logging.Logging.Error(url + ": " + response.StatusCode.ToString() + " / " + response.StatusDescription, "Client - GetImage", "");
                    return "";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Fetches the signature picture for MaNr from the service, with the same request, status
        /// and error handling as get_image, returning "" on any failure. MaNr goes into the query
        /// string as given, without URL encoding.
        /// </summary>
        private string get_unterschrift(string MaNr)
        {
            string url = resturi + "API/GetUnterschriftAsBase64ByMitarbeiternr?MaNr=" + MaNr;
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "GET";
            request.Headers["Authorization"] = "Bearer " + apikey;
            try
            {
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // Generate_Word reads this body with
                        // JsonConvert.DeserializeObject<string>, so the service sends the base64
                        // picture as a JSON string value, quotes included.
                        return new StreamReader(response.GetResponseStream()).ReadToEnd();
                    }
                    Logging.Logging.Error(url + ": " + response.StatusCode.ToString() + " / " + response.StatusDescription, "Clinet - DokList GetDocument", "");
                    return "";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Fills a base64 template from docdata and returns the result as base64: a Word document
        /// in the template's own format or, when Result_as_PDF is "True", the string DocGet
        /// returns. img_UL and img_UR are base64 pictures for the left and right signature; when
        /// empty, the pictures are fetched with get_unterschrift. img_faktura, when not empty, goes
        /// in at the TGEDKAdresseZustellungB99 bookmark. Flag fields of docdata are strings
        /// compared with exactly "True", so "true" counts as false.
        /// </summary>
        public string Generate_Word(string base64, Model.clsDocData docdata, string img_UL = "", string img_UR = "", string img_faktura = "")
        {
            WordDocument document = new WordDocument(new MemoryStream(Helper.EncodeExtensions.DecodeBase642ByteArray(base64)), FormatType.Automatic);
            CompatibilityMode compatibilityMode = document.Settings.CompatibilityMode;
            // The switch leaves Word2010 as it is and sets Word2010 for every other mode except
            // Word2013; the checks below then also set Word2010 for a mode ranked above Word2010
            // in the enum.
            switch (compatibilityMode)
            {
                case CompatibilityMode.Word2010:
                    document.Settings.CompatibilityMode = CompatibilityMode.Word2010;
                    break;
                case CompatibilityMode.Word2013:
                    break;
                default:
                    document.Settings.CompatibilityMode = CompatibilityMode.Word2010;
                    break;
            }
            if (compatibilityMode == CompatibilityMode.Word2010)
            {
                document.Settings.CompatibilityMode = CompatibilityMode.Word2010;
            }
            if (compatibilityMode > CompatibilityMode.Word2010)
            {
                document.Settings.CompatibilityMode = CompatibilityMode.Word2010;
            }
            // Read before any content edit and used at the end, so the output is saved in the
            // format the template was loaded in.
            FormatType formatType = document.ActualFormatType;
            // Each picture step runs only when its flag or argument is set. Nothing catches an
            // error in these steps, so any failure ends the whole call.
            if (docdata.Barcode)
            {
                Insert_Barcode(document, docdata);
            }
            if (docdata.PrintLogo)
            {
                insert_Logo(document, docdata);
            }
            if (img_faktura != "")
            {
                insert_ppfaktura(document, img_faktura);
            }

            // Each value can take up to three routes: a single bookmark when only TMBeginn is set,
            // the range between two bookmarks when both TMBeginn and TMEnd are set, and a field
            // name. The field name may be a $$ text placeholder and is also looked up as a form
            // field. Failures on each route are swallowed, so one bad value does not stop the
            // rest.
            foreach (Model.clsDocValue docValue in docdata.DocValues)
            {
                // With Form_ohne_Unterschrift "True", the two signature names and two functions
                // are blanked. This runs inside the loop before the current value is used, so on
                // the very first pass all four already hold "", and later passes repeat the same
                // work.
                if (docdata.Form_ohne_Unterschrift == "True")
                {
                    foreach (Model.clsDocValue signatureValue in docdata.DocValues)
                    {
                        if (signatureValue.TMBeginn.ToString() == "TGEDKVornameNameLinksB99")
                        {
                            signatureValue.Value = "";
                        }
                        if (signatureValue.TMBeginn.ToString() == "TGEDKVornameNameRechtsB99")
                        {
                            signatureValue.Value = "";
                        }
                        if (signatureValue.TMBeginn.ToString() == "TGEDKFunktionLinksB99")
                        {
                            signatureValue.Value = "";
                        }
                        if (signatureValue.TMBeginn.ToString() == "TGEDKFunktionRechtsB99")
                        {
                            signatureValue.Value = "";
                        }
                    }
                }

                if (docValue.TMBeginn.ToString() != "" && docValue.TMEnd.ToString() == "")
                {
                    try
                    {
                        BookmarksNavigator navigator = new BookmarksNavigator(document);
                        // Only the left and right name bookmarks get the facsimile block; every
                        // other bookmark goes to the plain text branch below.
                        bool isSignatureName = docValue.TMBeginn.ToString() == "TGEDKVornameNameLinksB99" || docValue.TMBeginn.ToString() == "TGEDKVornameNameRechtsB99";
                        if (isSignatureName && docdata.As_Faksimile == "True")
                        {
                            string functionLeft = "";
                            string functionRight = "";
                            // The function texts are collected from the whole list so the name
                            // block can show them under the name; if several entries share a key,
                            // the last one wins.
                            foreach (Model.clsDocValue functionValue in docdata.DocValues)
                            {
                                if (functionValue.TMBeginn.ToString() == "TGEDKFunktionLinksB99")
                                {
                                    functionLeft = functionValue.Value.ToString();
                                }
                                if (functionValue.TMBeginn.ToString() == "TGEDKFunktionRechtsB99")
                                {
                                    functionRight = functionValue.Value.ToString();
                                }
                            }
                            // The paragraph built below is laid out as line break, signature
                            // picture, line break, name, line break, function. Without a picture,
                            // the name block starts with two line breaks.
                            navigator.MoveToBookmark(docValue.TMBeginn.ToString());

                            IWParagraph paragraph = new WParagraph(document);
                            paragraph.AppendBreak(BreakType.LineBreak);
                            if (docValue.TMBeginn.ToString() == "TGEDKVornameNameLinksB99")
                            {
                                string signatureLeft = "";
                                if (img_UL != "")
                                {
                                    signatureLeft = img_UL.ToString();
                                }
                                else
                                {
                                    // Only reached when the caller gave no left picture. An
                                    // exception while decoding the answer or the picture ends in
                                    // the outer catch, so nothing is written at this bookmark.
                                    signatureLeft = JsonConvert.DeserializeObject<string>(get_unterschrift(docdata.Unterschrift_Links));
                                }
                                if (!string.IsNullOrEmpty(signatureLeft))
                                {
                                    MemoryStream imageStream = new MemoryStream(Convert.FromBase64String(signatureLeft));
                                    Image image = Image.FromStream(imageStream);
                                    paragraph.AppendPicture(image);
                                    imageStream.Dispose();
                                    image.Dispose();
                                }
                            }
                            else
                            {
                                string signatureRight = "";
                                if (img_UR != "")
                                {
                                    signatureRight = img_UR;
                                }
                                else
                                {
                                    signatureRight = JsonConvert.DeserializeObject<string>(get_unterschrift(docdata.Unterschrift_Rechts));
                                }
                                if (!string.IsNullOrEmpty(signatureRight))
                                {
                                    MemoryStream imageStream = new MemoryStream(Helper.EncodeExtensions.DecodeBase642ByteArray(signatureRight));
                                    Image image = Image.FromStream(imageStream);
                                    paragraph.AppendPicture(image);
                                    imageStream.Dispose();
                                    image.Dispose();
                                }
                            }
                            paragraph.AppendBreak(BreakType.LineBreak);
                            paragraph.AppendText(docValue.Value.ToString());
                            if (docValue.TMBeginn.ToString() == "TGEDKVornameNameLinksB99")
                            {
                                paragraph.AppendBreak(BreakType.LineBreak);
                                paragraph.AppendText(functionLeft);
                            }
                            else
                            {
                                paragraph.AppendBreak(BreakType.LineBreak);
                                paragraph.AppendText(functionRight);
                            }
                            navigator.InsertParagraph(paragraph);
                        }
                        else if (!(docdata.As_Faksimile == "True") || !(docValue.TMBeginn.ToString() == "TGEDKFunktionLinksB99") && !(docValue.TMBeginn.ToString() == "TGEDKFunktionRechtsB99"))
                        {
                            // Reached for every single bookmark except, in facsimile mode, the two
                            // function bookmarks, whose text already went under the signature; the
                            // value text is inserted at the bookmark position.
                            navigator.MoveToBookmark(docValue.TMBeginn.ToString());
                            navigator.InsertText(docValue.Value.ToString());
                        }
                    }
                    catch
                    {
                    }
                }

                // With both markers set, everything between the end of the TMBeginn bookmark and
                // the start of the TMEnd bookmark is replaced by the value; if either bookmark is
                // missing, the call throws and the value is skipped.
                if (docValue.TMBeginn.ToString() != "" && docValue.TMEnd.ToString() != "")
                {
                    try
                    {
                        ReplaceBookmarkContent(ref document, docValue.TMBeginn.ToString(), docValue.TMEnd.ToString(), docValue.Value.ToString());
                    }
                    catch
                    {
                    }
                }

                if (docValue.FieldName.ToString() != "")
                {
                    // A field name starting with "$$" is also replaced as plain text across the
                    // document, matched case-sensitively as a whole word; the form field search
                    // below still runs for it.
                    if (docValue.FieldName.ToString().StartsWith("$$", StringComparison.Ordinal))
                    {
                        Replace_Text(ref document, docValue.FieldName.ToString(), docValue.Value.ToString());
                    }
                    try
                    {
                        // Every text body is searched for a form field named FieldName, but the
                        // break leaves only the innermost loop, so in each text body just the
                        // first match is set. Any error ends the search for this value silently.
                        foreach (WSection section in document.Sections)
                        {
                            foreach (WTextBody textBody in section.ChildEntities)
                            {
                                foreach (WFormField formField in textBody.FormFields)
                                {
                                    if (formField.Name == docValue.FieldName.ToString())
                                    {
                                        formField.Text = docValue.Value.ToString();
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            // In facsimile mode, each case-insensitive whole-word match of "ZenvoNo" is tidied. An
            // empty paragraph right before its paragraph is removed. When the entity at
            // paragraphIndex + 1 is an empty paragraph, up to four entities at that index are
            // removed. Both positions come from paragraphIndex, which is read once before either
            // removal. Each RemoveAt that fails, such as past the end of the body, is ignored, so
            // fewer than four may go.
            if (docdata.As_Faksimile == "True")
            {
                TextSelection[] selections = document.FindAll("ZenvoNo", false, true);
                if (selections != null)
                {
                    foreach (TextSelection selection in selections)
                    {
                        WTextRange textRange = selection.GetAsOneRange();
                        WTextBody ownerBody = textRange.OwnerParagraph.OwnerTextBody;
                        int paragraphIndex = ownerBody.ChildEntities.IndexOf(textRange.OwnerParagraph);
                        if (paragraphIndex > 0 && ownerBody.ChildEntities[paragraphIndex - 1] is WParagraph && (ownerBody.ChildEntities[paragraphIndex - 1] as WParagraph).Items.Count == 0)
                        {
                            ownerBody.ChildEntities.RemoveAt(paragraphIndex - 1);
                        }
                        if (paragraphIndex + 1 < ownerBody.ChildEntities.Count && ownerBody.ChildEntities[paragraphIndex + 1] is WParagraph && (ownerBody.ChildEntities[paragraphIndex + 1] as WParagraph).Items.Count == 0)
                        {
                            for (int i = 0; i < 4; i++)
                            {
                                try
                                {
                                    ownerBody.ChildEntities.RemoveAt(paragraphIndex + 1);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }

            // Macros are read in list order. DOKUMENTSCHUETZEN, matched without regard to case,
            // protects the document so that only form fields can be edited. A macro with a
            // BookMark adds a bookmark of that name at the start of the first paragraph of the
            // first section.
            foreach (Model.clsDocMacro macro in docdata.DocMacros)
            {
                if (macro.Name.ToUpper() == "DOKUMENTSCHUETZEN")
                {
                    document.Protect(ProtectionType.AllowOnlyFormFields, "PROTECTION_PASSWORD");
                }
                if (macro.BookMark != "")
                {
                    // Macros run in list order, so a protect macro listed earlier sends later
                    // bookmark macros to the else branch. That branch lifts protection, adds the
                    // bookmark and protects again. This branch adds the same bookmark.
                    if (document.ProtectionType == ProtectionType.NoProtection)
                    {
                        // Needs a first section with at least one paragraph, else the index throws
                        // and, with no catch here, the whole call fails.
                        WParagraph firstParagraph = document.Sections[0].Paragraphs[0];
                        BookmarkStart bookmarkStart = new BookmarkStart(document, macro.BookMark);
                        firstParagraph.Items.Insert(0, bookmarkStart);
                        firstParagraph.Items.Insert(Math.Min(2, firstParagraph.Items.Count), new BookmarkEnd(document, macro.BookMark));
                    }
                    else
                    {
                        // Protect with NoProtection lifts the current protection so the bookmark
                        // can be added; afterwards it is set to form-fields-only, whatever type it
                        // had before.
                        document.Protect(ProtectionType.NoProtection, "PROTECTION_PASSWORD");
                        WParagraph firstParagraph = document.Sections[0].Paragraphs[0];
                        BookmarkStart bookmarkStart = new BookmarkStart(document, macro.BookMark);
                        BookmarkEnd bookmarkEnd = new BookmarkEnd(document, macro.BookMark);
                        firstParagraph.Items.Insert(0, bookmarkStart);
                        // The start marker now sits at index 0, so index 2 puts the end marker
                        // after the item that used to be first, and the bookmark wraps exactly
                        // that one item. If the first paragraph was empty it holds only the start
                        // marker, and the end marker follows it directly.
                        firstParagraph.Items.Insert(Math.Min(2, firstParagraph.Items.Count), bookmarkEnd);
                        document.Protect(ProtectionType.AllowOnlyFormFields, "PROTECTION_PASSWORD");
                    }
                }
            }

            // Saving happens before Close and Dispose, and ToArray copies the bytes out, so the
            // result does not depend on the disposed document.
            MemoryStream outputStream = new MemoryStream();
            if (formatType.ToString().ToUpper() == "DOTMXXX")
            {
                document.Save(outputStream, FormatType.Word2007Dotm);
            }
            else
            {
                // The document goes back out in the format detected when the template was loaded.
                document.Save(outputStream, formatType);
            }
            document.Close();
            document.Dispose();
            byte[] result = outputStream.ToArray();
            if (docdata.Result_as_PDF == "True")
            {
                // The Word bytes go to DocGet as base64, and the string returned by
                // Convert_Word_To_PDF is returned in place of the Word document.
                DocGet docGet = new DocGet("");
                return docGet.Convert_Word_To_PDF(Convert.ToBase64String(result), null, false);
            }
            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// Runs a find-and-replace inside one bookmark; an empty or missing bookmark name leaves
        /// the document untouched. The bookmark's content is taken as a TextBodyPart, each body
        /// item is passed with both strings to IterateTextBody, and the part is then written back
        /// over the bookmark.
        /// </summary>
        public static void ReplaceBookmarkText(ref WordDocument document, string bookmarkName, string textToFind, string textToReplace)
        {
            if (string.IsNullOrEmpty(bookmarkName) || document.Bookmarks.FindByName(bookmarkName) == null)
            {
                return;
            }
            BookmarksNavigator navigator = new BookmarksNavigator(document);
            navigator.MoveToBookmark(bookmarkName);
            TextBodyPart bookmarkContent = navigator.GetBookmarkContent();
            foreach (TextBodyItem bodyItem in bookmarkContent.BodyItems)
            {
                IterateTextBody(bodyItem, textToFind, textToReplace);
            }
            navigator.ReplaceBookmarkContent(bookmarkContent);
        }

        /// <summary>
        /// Replaces all content lying between two bookmarks, with bookmark1 before bookmark2. A
        /// temporary bookmark is started just after the end marker of bookmark1 and ended just
        /// before the start marker of bookmark2. Its content is replaced with the text, then the
        /// temporary bookmark is removed again. FindByName gives null for a missing name, so a
        /// missing bookmark throws a NullReferenceException on the next line.
        /// </summary>
        public void ReplaceBookmarkContent(ref WordDocument document, string bookmark1, string bookmark2, string replacementContent)
        {
            string tempBookmarkName = "tempBookmark";
            Bookmark firstBookmark = document.Bookmarks.FindByName(bookmark1);
            WParagraph firstParagraph = firstBookmark.BookmarkEnd.OwnerParagraph;
            int index = firstParagraph.Items.IndexOf(firstBookmark.BookmarkEnd);
            BookmarkStart tempStart = new BookmarkStart(document, tempBookmarkName);
            // Index + 1 puts the temporary start after bookmark1's end marker, so bookmark1's own
            // text lies outside the replaced range.
            firstParagraph.ChildEntities.Insert(index + 1, tempStart);
            Bookmark secondBookmark = document.Bookmarks.FindByName(bookmark2);
            WParagraph secondParagraph = secondBookmark.BookmarkStart.OwnerParagraph;
            index = secondParagraph.Items.IndexOf(secondBookmark.BookmarkStart);
            BookmarkEnd tempEnd = new BookmarkEnd(document, tempBookmarkName);
            // Inserting at the found index places the temporary end before bookmark2's start
            // marker, so bookmark2 stays outside the range as well.
            secondParagraph.ChildEntities.Insert(index, tempEnd);
            BookmarksNavigator navigator = new BookmarksNavigator(document);
            navigator.MoveToBookmark(tempBookmarkName);
            // The true argument keeps the formatting of the replaced content for the new text.
            navigator.ReplaceBookmarkContent(replacementContent, true);
            Bookmark tempBookmark = document.Bookmarks.FindByName(tempBookmarkName);
            // Removing the temporary bookmark frees its name for the next call.
            document.Bookmarks.Remove(tempBookmark);
        }

        /// <summary>
        /// Deletes every empty paragraph from a section body while keeping other body items.
        /// entityIndex walks all body items, while paragraphIndex counts only paragraphs, because
        /// Paragraphs.RemoveAt takes a paragraph index. On a removal neither index advances, since
        /// the next item slides into the same position. For [empty P, table, P "x"]: the empty P
        /// goes, the table moves entityIndex to 1, and "x" moves both indexes on, leaving [table, P
        /// "x"].
        /// </summary>
        private void RemoveEmptyParagraph(IWSection curSection)
        {
            int entityIndex = 0;
            int paragraphIndex = 0;
            while (entityIndex < curSection.Body.ChildEntities.Count)
            {
                BodyItemCollection bodyItems = curSection.Body.ChildEntities as BodyItemCollection;
                if (bodyItems[entityIndex].EntityType == EntityType.Paragraph)
                {
                    if ((bodyItems[entityIndex] as IWParagraph).Items.Count == 0)
                    {
                        curSection.Paragraphs.RemoveAt(paragraphIndex);
                    }
                    else
                    {
                        paragraphIndex++;
                        entityIndex++;
                    }
                }
                else
                {
                    entityIndex++;
                }
            }
        }

        /// <summary>
        /// Climbs the owner chain from a bookmark start until it reaches a section and returns that
        /// section, or returns null when the chain ends before any section.
        /// </summary>
        private static Entity GetOwnerEntity(BookmarkStart bookmarkStart)
        {
            Entity owner = bookmarkStart.Owner;
            while (!(owner is WSection))
            {
                if (owner == null)
                {
                    return owner;
                }
                owner = owner.Owner;
            }
            return owner;
        }

        /// <summary>
        /// Decodes the base64 picture and inserts it as a new paragraph at the
        /// TGEDKAdresseZustellungB99 bookmark; invalid base64 makes Convert.FromBase64String throw
        /// a FormatException, which is not caught here.
        /// </summary>
        public void insert_ppfaktura(WordDocument document, string ppfakturaimage)
        {
            BookmarksNavigator navigator = new BookmarksNavigator(document);
            navigator.MoveToBookmark("TGEDKAdresseZustellungB99");
            Image image = Image.FromStream(new MemoryStream(Convert.FromBase64String(ppfakturaimage)));
            IWParagraph paragraph = new WParagraph(document);
            paragraph.AppendPicture(image);
            image.Dispose();
            navigator.InsertParagraph(paragraph);
        }

        /// <summary>
        /// Builds one barcode image from docData and places a copy of it in every section: in the
        /// footer, in the first-page footer and at the end of the body's last paragraph, each
        /// positioned against the page.
        /// </summary>
        public void Insert_Barcode(WordDocument document, Model.clsDocData docData)
        {
            Image barcodeImage;
            BarcodeLib.Barcode barcode = new BarcodeLib.Barcode();
            string barcodeType = docData.barcode_type;
            // barcode_type "0" makes an I2of5 code from the 16 characters of Dokumentid at
            // positions 6 to 21, "1" makes a DataMatrix from barcode_content, and any other value
            // makes an I2of5C code from the 13 characters at positions 9 to 21. The linear cases
            // need a Dokumentid at least 22 characters long, else Substring throws. Both linear
            // kinds show positions 6 to 21 plus barcode_zusatz as text.
            switch (barcodeType)
            {
                case "0":
                    barcodeImage = barcode.Get_LinerBarcode(Barcoded.Symbology.I2of5, docData.Dokumentid.Substring(6, 16), docData.Dokumentid.Substring(6, 16) + docData.barcode_zusatz, docData.barcode_textposition, docData.Zusatz_Font, Convert.ToInt32(docData.Zusatz_FontSize), 0);
                    break;
                case "1":
                    // Font size is barcode_fontsize + 5 here, while the I2of5C case uses
                    // barcode_fontsize as it is and case "0" uses Zusatz_FontSize.
                    barcodeImage = barcode.Get_Datamatrix(DataMatrix.net.DmtxScheme.DmtxSchemeAscii, docData.barcode_content, 6, 6, 0, "Right", docData.barcode_text + docData.barcode_zusatz, docData.barcode_font, docData.barcode_fontsize + 5);
                    break;
                default:
                    barcodeImage = barcode.Get_LinerBarcode(Barcoded.Symbology.I2of5C, docData.Dokumentid.Substring(9, 13), docData.Dokumentid.Substring(6, 16) + docData.barcode_zusatz, docData.barcode_textposition, docData.barcode_font, Convert.ToInt32(docData.barcode_fontsize), 0);
                    break;
            }
            foreach (WSection section in document.Sections)
            {
                WPicture picture = new WPicture(document);
                picture.LoadImage(barcodeImage);
                picture.Height = docData.barcode_height;
                picture.Width = docData.barcode_width;
                picture.VerticalPosition = docData.barcode_left;
                picture.HorizontalPosition = docData.barcode_top;
                picture.HorizontalOrigin = HorizontalOrigin.Page;
                picture.VerticalOrigin = VerticalOrigin.Page;
                picture.TextWrappingStyle = TextWrappingStyle.Square;
                picture.TextWrappingType = TextWrappingType.Largest;
                // barcode_horizontal 0 turns the picture by 270 degrees, and any other value
                // leaves it upright; either way the final position is barcode_top down and
                // barcode_left across the page.
                if (docData.barcode_horizontal == 0)
                {
                    picture.Rotation = 270f;
                    picture.Height = docData.barcode_height;
                    picture.Width = docData.barcode_width;
                    picture.VerticalPosition = docData.barcode_top;
                    picture.HorizontalPosition = docData.barcode_left;
                }
                else
                {
                    picture.Rotation = 0f;
                    picture.Height = docData.barcode_height;
                    picture.Width = docData.barcode_width;
                    picture.VerticalPosition = docData.barcode_top;
                    picture.HorizontalPosition = docData.barcode_left;
                }
                // A picture has one owner, so each place gets a clone of its own.
                WPicture firstPagePicture = (WPicture)picture.Clone();
                section.HeadersFooters.Footer.AddParagraph().ChildEntities.Add(picture);
                section.HeadersFooters.FirstPageFooter.AddParagraph().ChildEntities.Add(firstPagePicture);
                if (section.HeadersFooters.FirstPageFooter.Paragraphs.Count < 1)
                {
                    section.HeadersFooters.FirstPageFooter.AddParagraph();
                    section.HeadersFooters.FirstPageFooter.Paragraphs[0].ChildEntities.Add(picture.Clone());
                }
                // LastParagraph is null for a body without paragraphs, and then no copy is added
                // to the body.
                IWParagraph lastParagraph = section.Body.LastParagraph;
                if (lastParagraph != null)
                {
                    lastParagraph.ChildEntities.Add(picture.Clone());
                }
            }
        }

        public void insert_Logo(WordDocument document, Model.clsDocData docData)
        {
            // The logo goes only into the header of the first section. Its file is the appSettings
            // value "Logo", else the path below.
            IWParagraph paragraph = document.Sections[0].HeadersFooters.Header.AddParagraph();
            Image logo = Image.FromFile(System.Configuration.ConfigurationManager.AppSettings["Logo"] ?? "E:\\Software-Projekte\\OnDoc\\Images\\quavarel_logo_4c_u.jpg");
            paragraph.AppendPicture(logo);
            logo.Dispose();
        }

        /// <summary>
        /// Decodes the base64 Word document and returns an empty string. With at least one section
        /// it first writes the split files described in the loop; with none it writes nothing.
        /// </summary>
        public string DocToPDF(string dokument)
        {
            WordDocument document = new WordDocument(new MemoryStream(Helper.EncodeExtensions.DecodeBase642ByteArray(dokument)), FormatType.Automatic);
            int sectionIndex = 0;
            foreach (WSection section in document.Sections)
            {
                // The section is cloned before RemoveAt, so the copy survives its removal from the
                // source.
                WordDocument sectionDocument = new WordDocument();
                sectionDocument.Sections.Add(section.Clone());
                FileStream sectionStream = new FileStream("x:\\T1.dotm", FileMode.OpenOrCreate, FileAccess.ReadWrite);
                sectionDocument.Save(sectionStream, FormatType.Rtf);
                document.Sections.RemoveAt(sectionIndex);
                FileStream remainderStream = new FileStream("x:\\T2.dotm", FileMode.OpenOrCreate, FileAccess.ReadWrite);
                document.Save(remainderStream, FormatType.Rtf);
                sectionDocument.Close();
                document.Close();
                sectionStream.Close();
                remainderStream.Close();
                sectionIndex++;
                // T1 and T2 hold one section and the rest, and the document is closed by now, so
                // the loop ends after the first section.
                break;
            }
            return "";
        }

        public int GetPageNumber(string text, WordDocument wd)
        {
            return 0;
        }

        /// <summary>
        /// Does the same split as DocToPDF, except that fields are updated first, so the written
        /// copies carry current field results; nothing is returned.
        /// </summary>
        public void Print_Word(string dokument)
        {
            WordDocument document = new WordDocument(new MemoryStream(Helper.EncodeExtensions.DecodeBase642ByteArray(dokument)), FormatType.Automatic);
            document.UpdateDocumentFields();
            int sectionIndex = 0;
            foreach (WSection section in document.Sections)
            {
                WordDocument sectionDocument = new WordDocument();
                sectionDocument.Sections.Add(section.Clone());
                FileStream sectionStream = new FileStream("x:\\T1.dotm", FileMode.OpenOrCreate, FileAccess.ReadWrite);
                sectionDocument.Save(sectionStream, FormatType.Rtf);
                document.Sections.RemoveAt(sectionIndex);
                FileStream remainderStream = new FileStream("x:\\T2.dotm", FileMode.OpenOrCreate, FileAccess.ReadWrite);
                document.Save(remainderStream, FormatType.Rtf);
                sectionDocument.Close();
                document.Close();
                sectionStream.Close();
                remainderStream.Close();
                sectionIndex++;
                // T1 and T2 hold one section and the rest, and the document is closed by now, so
                // the loop ends after the first section.
                break;
            }
        }

        /// <summary>
        /// Appends a clone of the section at SectionNumber to target; the source is unchanged, and
        /// an index outside the sections throws.
        /// </summary>
        public void SplitDocument(ref WordDocument wordDocument, ref WordDocument target, int SectionNumber)
        {
            target.Sections.Add(wordDocument.Sections[SectionNumber].Clone());
        }

        /// <summary>
        /// Counterpart of SplitDocument: clones every section except SectionNumber into target, in
        /// order, so together the two calls divide a document into one section and the rest. An
        /// out-of-range SectionNumber copies all sections.
        /// </summary>
        public void SplitDocument_Part2(ref WordDocument wordDocument, ref WordDocument target, int SectionNumber)
        {
            int sectionIndex = 0;
            foreach (WSection section in wordDocument.Sections)
            {
                if (sectionIndex != SectionNumber)
                {
                    target.Sections.Add(wordDocument.Sections[sectionIndex].Clone());
                }
                sectionIndex++;
            }
        }

        /// <summary>
        /// Trims the end of a text body. Walking backwards, it removes page breaks and paragraphs
        /// holding nothing but bookmarks or page breaks, and stops at the first paragraph with any
        /// other item. Page breaks at the end of that paragraph go too, and non-paragraph items
        /// such as tables are passed over, not treated as content. For [P "x", P(page break),
        /// P(empty)], the empty paragraph and the page-break paragraph go, and "x" stops the walk.
        /// </summary>
        private void RemoveEmptyItems(WTextBody textBody)
        {
            bool hasContent = false;
            for (int i = textBody.ChildEntities.Count - 1; i >= 0 && !hasContent; i--)
            {
                if (textBody.ChildEntities[i] is WParagraph)
                {
                    WParagraph paragraph = textBody.ChildEntities[i] as WParagraph;
                    for (int j = paragraph.Items.Count - 1; j >= 0; j--)
                    {
                        ParagraphItem item = paragraph.Items[j];
                        if (item is Break && (item as Break).BreakType == BreakType.PageBreak)
                        {
                            paragraph.Items.RemoveAt(j);
                        }
                        else if (!(item is BookmarkStart) && !(item is BookmarkEnd))
                        {
                            hasContent = true;
                            break;
                        }
                    }
                    if (paragraph.Items.Count == 0 || !hasContent)
                    {
                        textBody.ChildEntities.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces every case-sensitive whole-word occurrence in the document; Generate_Word uses
        /// it for $$ fields.
        /// </summary>
        public void Replace_Text(ref WordDocument wordDocument, string TextToReplace, string NewText)
        {
            wordDocument.Replace(TextToReplace, NewText, true, true);
        }

        /// <summary>
        /// Sets the text of form fields named fieldname using the same walk as Generate_Word: in
        /// each text body only the first match changes, and the whole body sits in a try, so any
        /// error is swallowed and the call never throws.
        /// </summary>
        public void Replace_Fieldtext(ref WordDocument wordDocument, string fieldname, string newvalue)
        {
            try
            {
                foreach (WSection section in wordDocument.Sections)
                {
                    foreach (WTextBody textBody in section.ChildEntities)
                    {
                        foreach (WFormField formField in textBody.FormFields)
                        {
                            if (formField.Name == fieldname)
                            {
                                formField.Text = newvalue;
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Decodes the base64 document and reports whether searchstring occurs at least once,
        /// ignoring case and matching whole words only.
        /// </summary>
        public bool FindText(string base64, string searchstring)
        {
            if (new WordDocument(new MemoryStream(Helper.EncodeExtensions.DecodeBase642ByteArray(base64)), FormatType.Automatic).Find(searchstring, false, true) != null)
            {
                return true;
            }
            return false;
        }
    }
}
