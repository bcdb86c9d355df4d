global using static QuaraRia.Common.Constants.Constants;

using System.Collections.Generic;

namespace QuaraRia.Common.Constants
{
    /// <summary>
    /// The app's constants. The code names the toggle status both as <c>Constants.EToggleStatus</c> and as
    /// <c>EToggleStatus</c>; the global <c>using static</c> above lets both forms name this one enum.
    /// </summary>
    public static partial class Constants
    {
        /// <summary>The icons a zone can have (the first is the default); each has a screen-reader text of the same name.</summary>
        public static readonly List<string> ZoneIconList = new List<string>
        {
            "ic_attic", "ic_bath", "ic_bed", "ic_chair", "ic_clothes", "ic_conservatory", "ic_dining", "ic_diningset", "ic_garage", "ic_kettle", "ic_lamp",
            "ic_laundry", "ic_pan", "ic_pillow", "ic_shower", "ic_sofa", "ic_studio", "ic_tools", "ic_toysbear", "ic_toysbunny", "ic_upstairs",
        };

        /// <summary>The status of a feature toggle.</summary>
        public enum EToggleStatus
        {
            /// <summary>
            /// UNDEFINED is 0, the value of any field never set. The members number from 0 in
            /// order, so stored or compared numbers shift if one is inserted or removed.
            /// </summary>
            UNDEFINED,
            Unknown,
            On,
            Off,
            Active,
        }
    }
}
