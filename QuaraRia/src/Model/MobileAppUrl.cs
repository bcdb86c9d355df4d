/*
 * Associates a named URL with the mobile app identified by MobileAppId.
 */
using MobileControls.Common.Validation;

namespace QuaraRia.Model
{
    public class MobileAppUrl : ValidatableBase
    {
        public int MobileAppId { get; set; }
        public string Name { get; set; }
        public string URL { get; set; }
    }
}
