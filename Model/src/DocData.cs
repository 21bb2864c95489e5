/*
 * Defines the Erstellungsart enum and clsDocData, a mutable holder for one document's settings.
 * The settings include identifiers, people, flags, barcode layout, a list of field values, a list
 * of macro entries and a DataTable. Nothing in these types checks or links the properties; callers
 * fill and read them directly.
 */
using System.Collections.Generic;
using System.Data;

namespace Model
{
    /// <summary>
    /// Each member has an explicit number, so reordering the members does not change the integer
    /// values 0 to 5.
    /// </summary>
    public enum Erstellungsart
    {
        DokumentBearbeiten=0,
        DokumentSpäterBearbeiten=1,
        DokumentAlsPDF=2,
        DokumentAlsPDFArchivieren=3,
        DokumentPreview=4,
        ErstellungInOffice=5,



    }

    public class clsDocData
    {
        public string Dokumentid { get; set; }
        public string DokumenttypNr { get; set; }
        public string VorlageNr { get; set; }
        public string DokumentDatum { get; set; }
        public string Termin { get; set; }
        public string Bezeichnung { get; set; }
        public string PartnerNr { get; set; }
        public string Ersteller  { get; set; }

        public string Verantwortlich { get; set; }
        public string Zustaendig { get; set; }
        public string Team { get; set; }
        /// <summary>
        /// Starts as an empty string, while most other string properties here stay null until set.
        /// </summary>
        public string zustelladresse { get; set; } = "";
        public string anrede { get; set; } = "";

        public string Unterschrift_Links { get; set; }
        public string Unterschrift_Rechts { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// These flags are strings, while Kopfzeile_generieren, Barcode and PrintLogo are bool, so
        /// callers must agree on the text they store.
        /// </summary>
        public string As_Faksimile { get; set; }
        public string Form_ohne_Unterschrift { get; set; }
        public string Lock { get; set; }
        public string Direct_to_Archive { get; set; }
        public string Result_as_PDF { get; set; }
        public bool Kopfzeile_generieren  { get; set; }

        public int barcode_top { get; set; }

        public int barcode_left { get; set; }

        public int barcode_width { get; set; }
        public int barcode_height { get; set; }

        public int barcode_horizontal { get; set; }

        public string barcode_textposition { get; set; }
        public bool Barcode { get; set; }

        public bool PrintLogo { get; set; }

        public string UseEDOKA_Values { get; set; }

        /// <summary>
        /// Neither list is created here; both are null until a caller assigns them.
        /// </summary>
        public List<clsDocValue> DocValues { get; set; }

        public List<clsDocMacro> DocMacros { get; set; }

        public DataTable dokumentwerte  { get; set; }


        public string barcode_zusatz { get; set; } = "";
        /// <summary>
        /// Barcode and Zusatz font settings have defaults (26 and 8 points), so a new instance is
        /// usable without setting them.
        /// </summary>
        public string barcode_font { get; set; } = "Bar 25i c HR";
        public int barcode_fontsize { get; set; } = 26;

        public string Zusatz_Font { get; set; } = "Arial";
        public int Zusatz_FontSize { get; set; } = 8;

        public string barcode_type { get; set; } = "";
        public string barcode_content { get; set; } = "";

        public string barcode_text { get; set; } = "";
    }
}
