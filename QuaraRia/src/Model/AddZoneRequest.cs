/*
 * Wraps zone details for an add-zone request together with a retry counter, both set through
 * SetProperty from ValidatableBase.
 */
using MobileControls.Common.Validation;

namespace QuaraRia.Model
{
    public class AddZoneRequest : ValidatableBase
    {
        #region Fields

        private int _retryCount;

        private AddEditDirectZone _zoneDetails;
        #endregion Fields

        #region Properties

        /// <summary>
        /// Holds a reference to a separate validatable zone object; it starts null until assigned.
        /// </summary>
        public AddEditDirectZone ZoneDetails
        {
            get
            {
                return _zoneDetails;
            }

            set
            {
                SetProperty(ref _zoneDetails, value);
            }
        }

        public int RetryCount
        {
            get
            {
                return _retryCount;
            }

            set
            {
                SetProperty(ref _retryCount, value);
            }
        }

        #endregion Properties
    }
}
