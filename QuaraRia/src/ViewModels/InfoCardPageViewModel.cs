/*
 * Drives a paged popup of information cards. Initialize takes the card list from the "cardsList"
 * navigation parameter and shows the first card. NextCommand advances Position, or closes the
 * popup on the last card; SkipCommand closes at once; LinkCommand goes back, passing the chosen
 * address to the previous page. PositionSelectedCommand recomputes the button text and the skip
 * button's visibility from Position, while ExecuteNextCommand changes only Position itself. Next,
 * Skip and Link share the CanNavigate flag, so taps made during one of them are ignored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using QuaraRia.Model;
using QuaraRia.Resx;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class InfoCardPageViewModel : BaseViewModel
    {
        #region Variables

        private ObservableCollection<InfoCard> _infoCards;
        private string _nextText;
        /// <summary>
        /// Zero-based index of the visible card, ranging from 0 to InfoCards.Count - 1 when there
        /// are cards.
        /// </summary>
        private int _position;
        private bool _skipButtonVisible;

        #endregion

        #region Constructor

        /// <summary>
        /// Instantiates an instance of the InfoCardPageViewModel. Pass in services using DI, initialise variables and commands.
        /// </summary>
        /// <param name="navigationService"></param>
        public InfoCardPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            NextCommand = new Command(ExecuteNextCommand);
            SkipCommand = new Command(ExecuteSkipCommand);
            LinkCommand = new Command(ExecuteLinkCommand);
            PositionSelectedCommand = new Command(ExecutePositionSelectedCommand);

            // Starting with an empty collection keeps InfoCards non-null when no "cardsList"
            // parameter is passed.
            _infoCards = new ObservableCollection<InfoCard>();
        }

        #endregion

        #region Command Properties

        public ICommand NextCommand { get; set; }
        public ICommand SkipCommand { get; set; }
        public ICommand LinkCommand { get; set; }
        public ICommand PositionSelectedCommand { get; set; }

        #endregion

        #region Properties

        public string NextText
        {
            get => _nextText;
            set => SetProperty(ref _nextText, value);
        }

        public int Position
        {
            get => _position;
            set => SetProperty(ref _position, value);
        }

        public bool SkipButtonVisible
        {
            get => _skipButtonVisible;
            set => SetProperty(ref _skipButtonVisible, value);
        }

        public ObservableCollection<InfoCard> InfoCards
        {
            get => _infoCards;
            set => SetProperty(ref _infoCards, value);
        }

        #endregion

        #region Lifecycle Methods

        /// <summary>
        /// Used to set up the view model and data based on some passed in parameters.
        /// </summary>
        /// <param name="parameters"></param>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Without the key, the empty collection from the constructor remains, so Count is 0,
            // the skip button is hidden and the button reads Done.
            if (parameters.ContainsKey("cardsList"))
            {
                var list = parameters.GetValue<List<InfoCard>>("cardsList");

                InfoCards = new ObservableCollection<InfoCard>(list);
            }

            Position = 0;
            // Example: with three cards the skip button is shown and the text is Next; with one
            // card the skip button is hidden and the text is Done.
            SkipButtonVisible = InfoCards.Count > 1;
            NextText = InfoCards.Count > 1 ? LanguageResources.NextUppercase : LanguageResources.DoneUppercase;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Shows the next card, or closes the popup if it's the last card.
        /// </summary>
        /// <param name="obj"></param>
        private void ExecuteNextCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the next button. Current Position: {Position}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // With three cards, Next moves Position from 0 to 1 to 2; at 2 the test 2 < 2
                    // fails and the popup closes. With no cards the test is 0 < -1, so the first
                    // tap closes the popup.
                    if (Position < _infoCards.Count - 1)
                    {
                        Position++;
                    }
                    else
                    {
                        CloseCardPopup();
                    }
                }
                catch (Exception exc)
                {
                    Logger.LogException(exc);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Closes the popup.
        /// </summary>
        /// <param name="obj"></param>
        private void ExecuteSkipCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the skip button. Current Position: {Position}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    CloseCardPopup();
                }
                catch (Exception exc)
                {
                    Logger.LogException(exc);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Closes the popup if the link is valid.
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteLinkCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The command parameter carries the link; a null or empty value does nothing
                    // apart from briefly clearing CanNavigate.
                    var address = obj?.ToString();

                    if (!string.IsNullOrEmpty(address))
                    {
                        Logger.LogEvent($"User has pressed the link button. Address: {address}.");

                        var param = new NavigationParameters();
                        param.Add("infoCardLink", address);

                        Logger.LogEvent("Navigating back from InfoCardPageViewModel.");

                        // The address goes back under "infoCardLink" as the popup closes, so the
                        // previous page receives it through its navigation parameters.
                        await NavigationService.GoBackAsync(param);
                    }
                }
                catch (Exception exc)
                {
                    Logger.LogException(exc);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Used to close the popup by going back a page using prism.
        /// </summary>
        private async void CloseCardPopup()
        {
            Logger.LogEvent($"Navigating back from InfoCardPageViewModel.");

            // Called by Next on the last card and by Skip; unlike the link path, it passes no
            // parameters back.
            await NavigationService.GoBackAsync();
        }

        /// <summary>
        /// Used to update the next command text and skip button visibility.
        /// </summary>
        /// <param name="obj"></param>
        private void ExecutePositionSelectedCommand(object obj)
        {
            try
            {
                // Same rule as in Initialize, applied to the current Position: with three cards,
                // positions 0 and 1 give Next with skip visible, and position 2 gives Done with
                // skip hidden.
                NextText = Position < InfoCards.Count - 1 ? LanguageResources.NextUppercase : LanguageResources.DoneUppercase;
                SkipButtonVisible = Position < InfoCards.Count - 1;
            }
            catch (Exception exc)
            {
                Logger.LogException(exc);
            }
        }

        #endregion
    }
}
