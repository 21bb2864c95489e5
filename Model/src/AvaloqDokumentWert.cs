/*
 * Holds one name and one value string, marked Serializable so it can pass through .NET
 * serialization; the constructor sets both through the public properties.
 */
using System;

namespace Model
{
    [Serializable]
    public class AvaloqDokumentWert
    {
        public AvaloqDokumentWert(string name, string value)
        {
            this.name = name;
            // The constructor parameter named value hides the property, so this. is needed to
            // reach the property.
            this.value = value;
        }

        private string strName;
        private string strValue;


        public string name
        {
            get { return this.strName; }
            set { this.strName = value; }
        }

        public string value
        {
            get { return this.strValue; }
            // Inside this setter, value is the setter's implicit parameter, not the property of
            // the same name.
            set { this.strValue = value; }
        }


    }
}
