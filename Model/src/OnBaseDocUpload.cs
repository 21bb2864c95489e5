/*
 * Groups three nested data classes under OnBaseDocUpload. OnBaseDokument is a document record
 * whose file content travels as a string. OnBaseDokumentFileUpload has the same fields minus that
 * content. Both carry a list of attribute name/value pairs.
 */
using System.Collections.Generic;

namespace Model
{
    public class OnBaseDocUpload
    {

        public class OnBaseDokument
        {

            public string dokumentTyp { get; set; }
            public string dokumentDatum { get; set; }
            public string dateiTyp { get; set; }
            public string bpNummer { get; set; }

            public string personNummer { get; set; }

            /// <summary>
            /// This property is the only difference from OnBaseDokumentFileUpload.
            /// </summary>
            public string dokumentDatei { get; set; }

            public List<attribute> attributes { get; set; }

        }

        public class attribute
        {
            public string fieldname { get; set; }
            public string fieldvalue { get; set; }

            /// <summary>
            /// Declaring this constructor removes the implicit parameterless one, so every
            /// attribute needs both strings when it is created.
            /// </summary>
            public attribute(string fname, string fvalue)
            {
                fieldname = fname;
                fieldvalue = fvalue;
            }

        }

        public class OnBaseDokumentFileUpload
        {

            public string dokumentTyp { get; set; }
            public string dokumentDatum { get; set; }
            public string dateiTyp { get; set; }
            public string bpNummer { get; set; }

            public string personNummer { get; set; }

            public List<attribute> attributes { get; set; }
        }
        
    }


}
