/*
 * Wraps site details for an add-site request together with a retry counter, both set through
 * SetProperty from ValidatableBase.
 */
using MobileControls.Common.Validation;

namespace QuaraRia.Model
{
    public class AddSiteRequest : ValidatableBase
    {
        #region Fields

        private int _retryCount;

        private AddEditDirectSite _siteDetails;
        #endregion Fields

        #region Properties

        /// <summary>
        /// Holds a reference to a separate validatable site object; it starts null until assigned.
        /// </summary>
        public AddEditDirectSite SiteDetails
        {
            get
            {
                return _siteDetails;
            }

            set
            {
                SetProperty(ref _siteDetails, value);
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
