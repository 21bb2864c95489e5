/*
 * Holds two strings, Name and BookMark; clsDocData keeps a list of these.
 */
namespace Model
{
    public class clsDocMacro
    {
        public string Name { get; set; }
        public string BookMark { get; set; }
    }
}
