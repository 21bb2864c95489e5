/*
 * Holds the inputs for generating one document. Most fields are strings, with a few bools, an
 * Erstellungsart choice and a DataTable of values. Only logo and frormularOhneUnterschrift have
 * explicit defaults; the others are null or false until set.
 */
using System.Data;

namespace Model
{
    public class clsdocgendata
    {
        public string bezeichnung { get; set; }
        public string dokumenttypnr  { get; set; }
        public string partnernr { get; set; }
       public string inhaberadresse { get; set; }

        public string zustelladresse { get; set; }

        public string anrede { get; set; }

        public string postzustellung { get; set; }
        public string dokumentdatum  { get; set; }
        public string ersteller  { get; set; }
        public string zustaendigkube  { get; set; }
        public string zustaendigmitarbeiter { get; set; }
        public string logo  { get; set; } ="";

        public bool frormularOhneUnterschrift { get; set; }=false;
        public string unterschriftLinks  { get; set; }
        public string unterschriftRehts { get; set; }
        public bool digitaleunterschrift  { get; set; }
        public string team  { get; set; }
        public string verantwortlich  { get; set; }
        public string status  { get; set; }
        public bool versandstrasse_moeglich { get; set; }
        /// <summary>
        /// Without assignment this is DokumentBearbeiten, since an enum field defaults to 0.
        /// </summary>
        public Erstellungsart erstellungsart  { get; set; }

        public DataTable dokumentwerte  { get; set; }
        /// <summary>
        /// This bool and the enum member ErstellungInOffice are separate, and nothing here keeps
        /// them in step.
        /// </summary>
        public bool erstelling_in_office { get; set; }



    }
}
