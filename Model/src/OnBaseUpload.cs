/*
 * Models a set of packages, each with text settings, a verified flag and a list of documents. Each
 * document is identified by ID, Bezeichnung and Partnernr.
 */
using System.Collections.Generic;

namespace Model
{
    public class Versandpakete
    {
        public List<Versandpaket> paket { get; set; }
    }

    public class Versandpaket
    {
        public string bezeichnung { get; set; }
        public string PaketNr { get; set; }
        public string Versandoption { get; set; }
        public string Mitteilung { get; set; }
        public string GAS { get; set; }
        public string GASAdresse { get; set; }

        public bool verified { get; set; }

        /// <summary>
        /// The singular name holds a list; it is null until assigned.
        /// </summary>
        public List<Versanddokument> Dokument { get; set; }

    }

    public class Versanddokument
    {
        public string DokumentID { get; set; }
        public string Bezeichnung { get; set; }
        public string Partnernr { get; set; }

        /// <summary>
        /// This is the only constructor, so a Versanddokument cannot be created without all three
        /// strings.
        /// </summary>
        public Versanddokument(string dokumentID, string bezeichnung, string partnernr)
        {
            DokumentID = dokumentID;
            Bezeichnung = bezeichnung;
            Partnernr = partnernr;
        }



    }



}
