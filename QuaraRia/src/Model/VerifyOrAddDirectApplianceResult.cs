/*
 * Result of verifying or adding an appliance: a numeric ResultCode, the appliance, and any extra
 * verification details.
 */
using QuaraRia.Common.Constants;
using Newtonsoft.Json;

namespace QuaraRia.Model
{
    public class VerifyOrAddDirectApplianceResult
    {
        public int ResultCode { get; set; }
        public DirectAppliance DirectAppliance { get; set; }

        public ExtraVerificationInfo ExtraVerificationInfo { get; set; }
    }
}
