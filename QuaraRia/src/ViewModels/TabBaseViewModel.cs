/*
 * Tab page view model that keeps an IsActive flag for Prism and raises IsActiveChanged through the
 * callback passed to SetProperty.
 */
using System;
using Prism;
using Prism.Navigation;

namespace QuaraRia.ViewModels
{
	public class TabBaseViewModel : BaseViewModel, IActiveAware
	{
        bool _isActive;
		public TabBaseViewModel(INavigationService navigationService) : base(navigationService)
		{
		}

        public event EventHandler IsActiveChanged;

        public bool IsActive
        {
            get => _isActive;
            set => SetProperty(ref _isActive, value, RaiseIsActiveChanged, nameof(IsActive));
        }

        /// <summary>
        /// Subclasses can override this to react when the tab is switched; if nothing subscribes,
        /// the null check skips the event.
        /// </summary>
        protected virtual void RaiseIsActiveChanged() =>
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
    }
}
