using System.Threading.Tasks;

namespace QuaraRia.Common.DependancyService
{
    /// <summary>
    /// The phone's screen reader (a platform service found through DependencyService).
    /// </summary>
    public interface IAccessibilityExtensions
    {
        /// <summary>Whether a screen reader is on.</summary>
        bool IsAccessibilityEnabled();

        /// <summary>Has the screen reader announce the text.</summary>
        Task SendAccessibilityText(string text);
    }
}
