/*
 * Carries the User and the list of DirectSite records returned from a logon.
 */
using System.Collections.Generic;
using MobileControls.Common.Validation;

namespace QuaraRia.Model
{
    public class LogonResult : ValidatableBase
    {
        public User User { get; set; }
        public List<DirectSite> Sites { get; set; }
    }
}
