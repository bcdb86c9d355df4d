/*
 * Backs a popup that lists the choices of a ContextDialogConfig. Config is set once in Initialize
 * from the navigation parameter. Tapping an item hands the item's action to
 * CommonDialogViewModel.CloseThenRun, so the popup is gone before the action starts.
 */
using System.Windows.Input;
using MobileControls.Model.ControlModels;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    /// <summary>
    /// View model of the "CommonContextDialog" popup: shows the <see cref="ContextDialogConfig"/> passed as "config";
    /// a choice closes the popup, then runs its action; cancel only closes it.
    /// </summary>
    public class CommonContextDialogViewModel : BindableBase, IInitialize
    {
        #region Fields

        private readonly INavigationService _navigationService;
        private ContextDialogConfig _config;

        #endregion

        #region Constructor

        public CommonContextDialogViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            ItemTappedCommand = new Command<ContextDialogItem>(ExecuteItemTappedCommand);
            // Cancel only goes back; no item action runs.
            CancelCommand = new Command(async () => await _navigationService.GoBackAsync());
        }

        #endregion

        #region Properties

        public ICommand ItemTappedCommand { get; }

        public ICommand CancelCommand { get; }

        public ContextDialogConfig Config
        {
            get => _config;
            set => SetProperty(ref _config, value);
        }

        #endregion

        #region Methods

        public void Initialize(INavigationParameters parameters)
        {
            // Prism's GetValue yields null when "config" was not passed, so the popup then shows
            // no choices.
            Config = parameters.GetValue<ContextDialogConfig>("config");
        }

        private void ExecuteItemTappedCommand(ContextDialogItem item)
        {
            // CloseThenRun is async void: the command returns at once, and the item's action runs
            // only after the popup has been popped.
            CommonDialogViewModel.CloseThenRun(_navigationService, item.Action);
        }

        #endregion
    }
}
