/*
 * Declares a public class in the Model namespace with no members.
 */
namespace Model
{
    public class Class1
    {

    }
}
