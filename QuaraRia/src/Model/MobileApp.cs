/*
 * Describes a companion mobile app by id, name, minimum version string and a store link for each
 * platform.
 */
namespace QuaraRia.Model
{
    public class MobileApp
    {
        public int Id { get; set; }
        public string AppName { get; set; }
        public string DisplayName { get; set; }
        public string MinimumAppVersion { get; set; }
        public string PlayUrl { get; set; }
        public string AppleUrl { get; set; }
    }
}
