/*
 * Holds the settings and counters of one serienbrief in mutable properties. These include dates,
 * people numbers as ints, status counters, images and a template as strings, a DataSet and a list
 * of clsDocValue. Many properties have defaults so a fresh instance has no null strings except
 * filename, barcode_zusatz and the reference-type members.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Model
{
    public class serienbrief
    {
        public int serienbriefnr { get; set; }
        public string bezeichnung { get; set; } = "";
        /// <summary>
        /// Each DateTime initializer reads DateTime.Now separately when the object is built. The
        /// five date fields thus hold the local creation time, possibly differing by a few ticks.
        /// </summary>
        public DateTime dokumentdatum { get; set; } = DateTime.Now;
        public int verantwortlich { get; set; }
        public int postzustellung { get; set; }
        public int zustaendig { get; set; }
        public int unterschriftlinks { get; set; }
        public int unterschriftrechts { get; set; }
        public int team { get; set; }
        public int mutierer { get; set; }
        /// <summary>
        /// Both flags are text, defaulting to the string False rather than a bool.
        /// </summary>
        public string ohne_unterschrift { get; set; } = "False";
        public string faksimile_unterschrfit { get; set; } = "False";



        public int status { get; set; }


        public DateTime archivdatum { get; set; } = DateTime.Now;
        public DateTime termin { get; set; } = DateTime.Now;
        public string bemerkung { get; set; } = "";
        public DateTime erstellt_am { get; set; } = DateTime.Now;
        public DateTime mutiert_am { get; set; } = DateTime.Now;
        public int dokumenttypnr { get; set; }
        /// <summary>
        /// A new instance starts active.
        /// </summary>
        public bool aktiv { get; set; } = true;


        public int windowwidth { get; set; }
        public int windowheight { get; set; }
        public int treewidth { get; set; }
        public int fehlerhaft { get; set; }
        public int inBearbeitung { get; set; }
        public int erstellt { get; set; }
        public int gedruckt { get; set; }
        public int bestaetigt { get; set; }
        public int ausgeloest { get; set; }
        public int bldossier { get; set; }
        public int vertrag { get; set; }

        public int ppfaktura { get; set; }
        public string VorlageBase64 { get; set; } = "";
        public string img_unterschriftlinks { get; set; } = "";
        public string img_unterschrfitrechts { get; set; } = "";
        public string img_faktura { get; set; } = "";

        public int officevorlagenr { get; set; }
        public string filename { get; set; }
        /// <summary>
        /// The DataSet is not created here and stays null until assigned.
        /// </summary>
        public DataSet dsempfaenger { get; set; }

        public List<clsDocValue> DocValues { get; set; }

        public string barcode_font { get; set; } = "";
        /// <summary>
        /// Unlike clsDocData, where the font size is an int defaulting to 26, this is a string
        /// defaulting to empty. Copying between the two needs a conversion.
        /// </summary>
        public string barcode_fontsize { get; set; } = "";
        public int barcode_height { get; set; }
        public int barcode_width { get; set; }
        public int barcode_top { get; set; }
        public int barcode_left { get; set; }
        public string barcode_textposition { get; set; } = "";
        public string barcode_type { get; set; } = "";
        public string barcode_content { get; set; } = "";
        public int barcode_horizontal { get; set; } 
        /// <summary>
        /// It has no initializer, so it stays null while the neighbouring barcode strings start
        /// empty.
        /// </summary>
        public string barcode_zusatz { get; set; }

        public string barcode_text { get; set; } = "";



    }
}
