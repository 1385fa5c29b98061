/*
 * Home menu with six buttons, each bound to a RelayCommand that navigates to one fixed page key
 * through the base class's NavigationService. Commands are created lazily on first read and
 * cached, so bindings always get the same instance. The page shows the settings cog but no back
 * arrow.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;

namespace HNote.Shared
{
    public class SpringBoardViewModel : PageViewModel
    {
        private RelayCommand chartButtonCommand;
        private RelayCommand encButtonCommand;
        private RelayCommand publicationButtonCommand;
        private RelayCommand portInformationButtonCommand;
        private RelayCommand marineLifeButtonCommand;
        private RelayCommand checkStatusButtonCommand;

        /// <summary>
        /// Title and header flags are set once here; ShowBackArrow is false, unlike the other page
        /// view models in this document.
        /// </summary>
        public SpringBoardViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            Title = "H-Note";
            ShowSettingsCog = true;
            ShowBackArrow = false;
        }

        public RelayCommand ChartButtonCommand
        {
            get
            {
                // The ?? pattern builds the command only when the field is null; the can-execute
                // lambda always returns true, so these buttons are never disabled by their
                // commands.
                return this.chartButtonCommand
                    ?? (this.chartButtonCommand = new RelayCommand(
                                                this.OnChartButtonCommand,
                                                () => true));
            }
        }

        public RelayCommand EncButtonCommand
        {
            get
            {
                return this.encButtonCommand
                    ?? (this.encButtonCommand = new RelayCommand(
                                                this.OnEncButtonCommand,
                                                () => true));
            }
        }

        public RelayCommand PublicationButtonCommand
        {
            get
            {
                return this.publicationButtonCommand
                    ?? (this.publicationButtonCommand = new RelayCommand(
                                                this.OnPublicationButtonCommand,
                                                () => true));
            }
        }

        public RelayCommand PortInformationButtonCommand
        {
            get
            {
                return this.portInformationButtonCommand
                    ?? (this.portInformationButtonCommand = new RelayCommand(
                                                this.OnPortInformationButtonCommand,
                                                () => true));
            }
        }

        public RelayCommand MarineLifeButtonCommand
        {
            get
            {
                return this.marineLifeButtonCommand
                    ?? (this.marineLifeButtonCommand = new RelayCommand(
                                                this.OnMarineLifeButtonCommand,
                                                () => true));
            }
        }

        public RelayCommand CheckStatusButtonCommand
        {
            get
            {
                return this.checkStatusButtonCommand
                    ?? (this.checkStatusButtonCommand = new RelayCommand(
                                                this.OnCheckStatusButtonCommand,
                                                () => true));
            }
        }

        /// <summary>
        /// Each handler passes a string key to NavigateTo; the key must match one registered with
        /// the navigation service.
        /// </summary>
        private void OnChartButtonCommand()
        {
            NavigationService.NavigateTo("ChartPage");
        }

        private void OnEncButtonCommand()
        {
            NavigationService.NavigateTo("EncPage");
        }

        private void OnPublicationButtonCommand()
        {
            NavigationService.NavigateTo("PublicationPage");
        }

        private void OnPortInformationButtonCommand()
        {
            NavigationService.NavigateTo("PortInformationPage");
        }

        private void OnMarineLifeButtonCommand()
        {
            // The marine life command uses the key MarineInformationPage; the key, not the command
            // name, is what NavigateTo matches.
            NavigationService.NavigateTo("MarineInformationPage");
        }

        private void OnCheckStatusButtonCommand()
        {
            NavigationService.NavigateTo("CheckStatusPage");
        }
    }
}
