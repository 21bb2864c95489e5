/*
 * Bundles three strings given to the constructor; the public setters let them change afterwards.
 */
namespace Model
{
    public class clsdok
    {
        public string dokument { get; set; }
        public string doktype { get; set; }
        public string extension { get; set; }

        public clsdok(string dokument, string doktype, string extension)
        {
            this.dokument = dokument;
            this.doktype = doktype;   

            this.extension = extension;

        }
    }
}
