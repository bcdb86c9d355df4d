/*
 * Maps a file name to an int resource id by reflection. It drops the directory and extension, then
 * reads the public field of that name from the given type, returning 0 when there is none. For
 * example, "icons/badge.png" looks up the field "badge".
 */
using System.IO;
using System.Linq;
using Android.Graphics.Drawables;

using Android.OS;

namespace QuaraRia.Droid.Renderers.Utils
{
    internal static class ResourceManagerEx
    {
        internal static int IdFromTitle(string title, System.Type type)
        {
            string name = Path.GetFileNameWithoutExtension(title);
            return GetId(type, name);
        }

        private static int GetId(System.Type type, string propertyName)
        {
            var props = type.GetFields();
            var prop = props.Select(p => p)
                            .FirstOrDefault(p => p.Name == propertyName);
            // Static fields ignore the object passed to GetValue; a field that is not an int makes
            // the cast throw.
            return prop != null
                   ? (int)prop.GetValue(type)
                   : 0;
        }
    }
}
