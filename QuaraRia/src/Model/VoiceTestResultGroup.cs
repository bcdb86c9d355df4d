/*
 * Holds a site's id, name and error flag for grouping voice test results.
 */
using System;
using MobileControls.Common.Validation;

namespace QuaraRia.Model
{
    public class VoiceTestResultGroup
    {
        public Guid SiteId { get; set; }
        public string SiteName { get; set; }
        public bool IsError { get; set; }
    }
}
