/*
 * Pairs a kind of extra verification information with an alternative MobileApp record.
 */
using QuaraRia.Common.Constants;
using MobileControls.Common.Validation;

namespace QuaraRia.Model
{
    public class ExtraVerificationInfo : ValidatableBase
    {
        public EExtraVerificationInfoType InfoType { get; set; }
        public MobileApp AlternativeMobileApp { get; set; }
    }
}
