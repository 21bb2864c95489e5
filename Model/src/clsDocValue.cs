/*
 * Holds four strings per entry; clsDocData and serienbrief keep lists of them.
 */
namespace Model
{
    public class clsDocValue
    {
        public string TMBeginn { get; set; }
        public string TMEnd { get; set; }
        public string FieldName { get; set; }
        public string Value { get; set; }
    }
}
