/*
 * One row of voice test results, which TestRowType marks as either a site row or another kind of
 * row. Each row carries the current names, the proposed new site name or predefined zone, and
 * error flags. Derived flags tell a view whether a site has no zones and whether the row or its
 * site has an error.
 */
using QuaraRia.Common.Constants;
using MobileControls.Common.Validation;
using System;

namespace QuaraRia.Model
{
    public class VoiceTestResult : ValidatableBase
    {
        public Guid SiteId { get; set; }
        public string SiteName { get; set; }

        public int NumberOfZonesInSite { get; set; }

        private string _newSiteName;
        public string NewSiteName { 
            get => _newSiteName;
            set
            {
                SetProperty(ref _newSiteName, value);
            }
        }
        public Guid ZoneId { get; set; }
        public string ZoneName { get; set; }
        public PredefinedZone PredefinedZone { get; set; }

        private PredefinedZone _newPredefinedZone;
        public PredefinedZone NewPredefinedZone
        {
            get => _newPredefinedZone;
            set
            {
                SetProperty(ref _newPredefinedZone, value);
            }
        }

        public bool IsError { get; set; }
        public EVoiceTestRowType TestRowType { get; set; }
        public bool IsSite { get => TestRowType == EVoiceTestRowType.Site; }

        public bool SiteHasNoZones
        {
            // A count of zero or below reads as a site with no zones.
            get => NumberOfZonesInSite < 1;
        }

        public bool SiteIsErrorOrHasAtLeast1Error
        {
            get
            {
				// True when either this row's own IsError or the separately assigned
				// SiteHasAtLeast1Error flag is set.
				if (SiteHasAtLeast1Error || IsError)
				{
                    return true;
				} else
				{
                    return false;
				}
            }
        }

        private bool _siteHasAtLeast1Error;
        public bool SiteHasAtLeast1Error
        {
            get => _siteHasAtLeast1Error;

            set
            {
                SetProperty(ref _siteHasAtLeast1Error, value);
            }
        }
    }
}
