/*
 * Adds HasMethod to every object, which asks reflection whether the runtime type has a public
 * method with the given name.
 */
using System.Web;
using System.Reflection;

namespace LanraVex.Modules.LanraVexGallery
{
    public static class ExtensionMethods
    {

        public static bool HasMethod(this object objectToCheck, string methodName)
        {
            var type = objectToCheck.GetType();
            // Type.GetMethod throws AmbiguousMatchException when the name is overloaded, and a
            // null receiver throws before the lookup.
            return type.GetMethod(methodName) != null;
        }
    }
}
