/*
 * Request data for creating a schedule for a site, optionally copied from an existing schedule
 * that is held by id and shown by name. Every property except RetryCount is set through
 * SetProperty from ValidatableBase, and the name and description carry [Required].
 */
using MobileControls.Common.Validation;
using System;
using System.ComponentModel.DataAnnotations;
using LanguageResources = QuaraRia.Resx.LanguageResources;

namespace QuaraRia.Model
{
    public class AddScheduleRequest : ValidatableBase
    {
        #region Fields

        /// <summary>
        /// Defaults to Guid.Empty, which is the value left when no source schedule is set.
        /// </summary>
        private Guid _copyScheduleFromId;
        private string _scheduleDescription;
        private string _scheduleName;
        private Guid _siteId;

        #endregion Fields

        #region Constructors

        public AddScheduleRequest()
        {
        }

        #endregion Constructors

        #region Properties

        public Guid CopyScheduleFromId
        {
            get
            {
                return _copyScheduleFromId;
            }

            set
            {
                SetProperty(ref _copyScheduleFromId, value);
            }
        }

        public Guid SiteId
        {
            get
            {
                return _siteId;
            }

            set
            {
                SetProperty(ref _siteId, value);
            }
        }

        /// <summary>
        /// Starts as the localized None text from LanguageResources, so a new request shows that
        /// label before any source schedule is picked.
        /// </summary>
        private string _copyScheduleFromName = LanguageResources.None;

        public string CopyScheduleFromName
        {
            get
            {
                return _copyScheduleFromName;
            }

            set
            {
                SetProperty(ref _copyScheduleFromName, value);
            }
        }

        /// <summary>
        /// [Required] rejects null, empty or whitespace-only text, so a new request fails
        /// validation until ScheduleName is given.
        /// </summary>
        [Required]
        public string ScheduleName
        {
            get
            {
                return _scheduleName;
            }

            set
            {
                SetProperty(ref _scheduleName, value);
            }
        }

        [Required]
        public string ScheduleDescription
        {
            get
            {
                return _scheduleDescription;
            }

            set
            {
                SetProperty(ref _scheduleDescription, value);
            }
        }

        public int RetryCount { get; set; }

        #endregion Properties
    }
}
