/*
 * Carries a site count and the list of VoiceTestResult rows.
 */
using QuaraRia.Common.Constants;
using MobileControls.Common.Validation;
using System.Collections.Generic;

namespace QuaraRia.Model
{
    public class VoiceTestResponse : ValidatableBase
    {
        public int NumberOfSites { get; set; }
        public List<VoiceTestResult> VoiceTestResults { get; set; }
    }
}
