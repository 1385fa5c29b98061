/*
 * Edits the supply-related text fields of a port information model: assigning PortInformationModel
 * copies five of its strings into bindable properties, and the save command writes them back into
 * that same model object before going back. Nothing is persisted here, so the changes live in
 * whichever holder shares that model reference.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using HNote.Data.Models;

namespace HNote.Shared
{
    public class SupplyViewModel : PageViewModel
    {
        private string supply;
        private string services;
        private string communications;
        private string portAuthority;
        private string view;

        private PortInformationHNoteModel portInformationModel;

        public PortInformationHNoteModel PortInformationModel
        {
            get
            {
                return this.portInformationModel;
            }

            // The copy runs on every assignment, because the result of Set is ignored; reassigning
            // the same model discards edits not yet written into it.
            set
            {
                Set(ref this.portInformationModel, value);

                Supply = this.PortInformationModel.Supply;
                Services = this.PortInformationModel.Services;
                Communications = this.PortInformationModel.Communications;
                PortAuthority = this.PortInformationModel.PortAuthority;
                View = this.PortInformationModel.View;
            }
        }

        public SupplyViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            Title = "Supply";
            ShowSettingsCog = false;
            ShowBackArrow = true;
        }

        public string Supply
        {
            get
            {
                return this.supply;
            }

            set
            {
                Set(ref this.supply, value);
            }
        }

        public string Services
        {
            get
            {
                return this.services;
            }

            set
            {
                Set(ref this.services, value);
            }
        }

        public string Communications
        {
            get
            {
                return this.communications;
            }

            set
            {
                Set(ref this.communications, value);
            }
        }

        public string PortAuthority
        {
            get
            {
                return this.portAuthority;
            }

            set
            {
                Set(ref this.portAuthority, value);
            }
        }

        public string View
        {
            get
            {
                return this.view;
            }

            set
            {
                Set(ref this.view, value);
            }
        }

        private RelayCommand saveSupplyCommand;
        public RelayCommand SaveSupplyCommand
        {
            get
            {
                // Built once on first read; its can-execute check is always true.
                return this.saveSupplyCommand
                ?? (this.saveSupplyCommand = new RelayCommand(
                                                this.OnSaveSupply,
                                                () => true));
            }
        }

        /// <summary>
        /// Nothing is awaited in this async void handler; it mutates the model held in
        /// PortInformationModel directly and navigates back, with no validation or confirmation.
        /// </summary>
        private async void OnSaveSupply()
        {
            PortInformationModel.Supply = Supply;
            PortInformationModel.Services = Services;
            PortInformationModel.Communications = Communications;
            PortInformationModel.PortAuthority = PortAuthority;
            PortInformationModel.View = View;

            // Any other way off the page skips the copy above, leaving the model unchanged by
            // edits made here.
            NavigationService.GoBack();
        }
    }
}
