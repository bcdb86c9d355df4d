/*
 * Outcome for one appliance: its id, a result string and an IsException flag.
 */
using MobileControls.Common.Validation;

namespace QuaraRia.Model
{
    public class DirectApplianceCommandResult : ValidatableBase
	{
        public string ApplianceId { get; set; }
        public string Result { get; set; }
        public bool IsException { get; set; }
    }
}
