using Newtonsoft.Json;

namespace MobileControls.Common.Utils
{
    /// <summary>
    /// Helpers for model objects.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>A deep copy made by a JSON round trip, so an edit page does not change the cached object.</summary>
        public static T Clone<T>(this T source)
        {
            // Members marked [JsonIgnore], such as the Errors of a ValidatableBase, start empty in
            // the copy. A null source gives default.
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }
    }
}
