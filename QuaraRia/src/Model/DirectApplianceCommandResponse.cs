/*
 * Reply to a command sent to the appliances of one site: whether the database was updated, plus
 * one result per appliance.
 */
using MobileControls.Common.Validation;
using System;
using System.Collections.Generic;

namespace QuaraRia.Model
{
    public class DirectApplianceCommandResponse : ValidatableBase
	{
        public Guid SiteId { get; set; }
        public bool DatabaseUpdated { get; set; }
        public IEnumerable<DirectApplianceCommandResult> DirectApplianceCommandResults { get; set; }
    }
}
