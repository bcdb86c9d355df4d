/*
 * Carries a source day and the list of days to copy to, both as short day numbers.
 */
using MobileControls.Common.Validation;
using System.Collections.Generic;

namespace QuaraRia.Model
{
    public class CopyToDaysPopupResult : ValidatableBase
    {
        public List<short> ToDays { get; set; }
        public short FromDay { get; set; }
    }
}
