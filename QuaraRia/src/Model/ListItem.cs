/*
 * A generic list entry whose TrimmedDisplayName keeps names of up to 37 characters. Longer names
 * are cut to 37 characters plus "...", so a 50-character name becomes 40 characters long.
 */
using Xamarin.Forms;

namespace QuaraRia.Model
{
    public class ListItem
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string ExtraInfo { get; set; }

        public string TrimmedDisplayName { get=> DisplayName.Length <= 37? DisplayName: DisplayName.Substring(0, 37) + "..."; }
    }
}
