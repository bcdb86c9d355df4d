/*
 * Holds a change made on a voice test row: a new site name, or a new predefined zone for the zone
 * given by ZoneId, tagged with the row type. Both new values go through SetProperty so bound
 * editors can follow them.
 */
using MobileControls.Common.Validation;
using System;
using QuaraRia.Common.Constants;

namespace QuaraRia.Model
{
    public class VoiceTestChange : ValidatableBase
    {
        public Guid SiteId { get; set; }

        private string _newSiteName;
        public string NewSiteName
        {
            get => _newSiteName;
            set 
            {
                SetProperty(ref _newSiteName, value);
            }
        }

        public Guid ZoneId { get; set; }

        private PredefinedZone _newPredefinedZone;
        public PredefinedZone NewPredefinedZone 
        {
            get => _newPredefinedZone;
            set
            {
                SetProperty(ref _newPredefinedZone, value);
            }
        }

        public EVoiceTestRowType TestRowType { get; set; }
    }
}
