global using static QuaraRia.Common.Constants.Constants;

namespace QuaraRia.Common.Constants
{
    /// <summary>
    /// The app's constants. The code names the toggle status both as <c>Constants.EToggleStatus</c> and as
    /// <c>EToggleStatus</c>; the global <c>using static</c> above lets both forms name this one enum.
    /// </summary>
    public static partial class Constants
    {
        /// <summary>The status of a feature toggle.</summary>
        public enum EToggleStatus
        {
            UNDEFINED,
            Unknown,
            On,
            Off,
            Active,
        }
    }
}
