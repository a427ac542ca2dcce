/*
 * Declares an empty internal class with no members or behaviour.
 */
namespace InteractiveGTA5
{
    internal class BaseLibExtention
    {
    

    }
}
