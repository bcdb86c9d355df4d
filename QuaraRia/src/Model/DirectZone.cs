/*
 * Models a zone within a site for binding. It holds the zone's appliances and settings, lets a
 * predefined zone replace the typed name, and substitutes defaults for a blank icon or colour. It
 * also exposes appliance count flags that are refreshed whenever the list is replaced.
 */
using System;
using System.Collections.Generic;
using MobileControls.Common.Validation;
using QuaraRia.Common.Constants;
using System.ComponentModel.DataAnnotations;


namespace QuaraRia.Model
{
    public class DirectZone : ValidatableBase
    {
        private List<DirectAppliance> _directAppliances = new List<DirectAppliance>();

        private string _icon = Constants.ZoneIconList[0];
        private string _iconColor = "#FFE03676";
        private string _zoneName = string.Empty;
        private bool _isSelected;

        public Guid Id { get; set; }

        public string ZoneName
        {
            // When PredefinedZone is set, its Name is returned and the stored _zoneName is
            // ignored, although the setter still stores the value.
            get => PredefinedZone is null ? _zoneName :  PredefinedZone.Name;
            set => SetProperty(ref _zoneName, value);
        }

        public string ZoneSubText { get; set; }
        public Guid SiteId { get; set; }

        public List<DirectAppliance> DirectAppliances
        {
            get => _directAppliances;
            set 
            { 
                SetProperty(ref _directAppliances, value);
                // NumberOfAppliances and HasAppliances are computed, so replacing the list must
                // raise their change events by name. Adding items to the existing list raises
                // neither event.
                RaisePropertyChanged("NumberOfAppliances");
                RaisePropertyChanged("HasAppliances");
            }
        }

        public DirectZoneSetting DirectZoneSetting { get; set; }

        public string Icon
        {
            // A null or empty icon reads as the first entry of Constants.ZoneIconList, the same
            // value the field starts with.
            get => string.IsNullOrEmpty(_icon) ? Constants.ZoneIconList[0] : _icon;
            set => SetProperty(ref _icon, value);
        }

        public string IconColor
        {
            // A blank colour reads back as the default "#FFE03676", matching the field's initial
            // value.
            get => string.IsNullOrEmpty(_iconColor) ? "#FFE03676" : _iconColor;
            set => _iconColor = value;
        }

        public int? PredefinedZoneId
        {
            get => _predefinedZoneId;
            set => SetProperty(ref _predefinedZoneId, value);
        }

        [Required]
        private int? _predefinedZoneId;

        private PredefinedZone _predefinedZone;

        public PredefinedZone PredefinedZone
        {
            get => _predefinedZone;
            set => SetProperty(ref _predefinedZone, value);
        }

        public int NumberOfAppliances
        {
            get
            {
                // A null list counts as zero appliances rather than throwing.
                return DirectAppliances != null ? DirectAppliances.Count : 0;
            }
        }

        public bool HasAppliances
        {
            get
            {
                return DirectAppliances != null && DirectAppliances.Count > 0;
            }
        }

        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }
    }
}
