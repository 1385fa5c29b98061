/*
 * Edits five berthing text fields of a port information model on a separate page: directions, tug,
 * wharves, cargo handling, and repair and rescue. Setting PortInformationModel loads those fields
 * into bindable properties, which the page then edits freely. The save command copies all five
 * back into the same model object and returns to the previous page. Nothing is written to storage
 * here, so the edits live only in that shared model object.
 */
namespace HNote.Shared
{
    using GalaSoft.MvvmLight.Command;
    using HNote.Data.Models;
    using GalaSoft.MvvmLight.Views;

    public class BerthingViewModel : PageViewModel
    {
        private string directions;
        private string tug;
        private string wharves;
        private string cargoHandling;
        private string repairAndRescue;




        #region Public Properties

        private PortInformationHNoteModel portInformationModel;

        public PortInformationHNoteModel PortInformationModel
        {
            get
            {
                return this.portInformationModel;
            }

            set
            {
                // Set stores the reference first, so the reads below come from the new model; a
                // null value makes them throw.
                this.Set(ref this.portInformationModel, value);

                this.Directions = PortInformationModel.Directions;
                this.Tug = PortInformationModel.Tug;
                this.Wharves = PortInformationModel.Wharves;
                this.CargoHandling = PortInformationModel.CargoHandling;
                this.RepairAndRescue = PortInformationModel.RepairAndRescue;
            }
        }



        #endregion

        #region Ctors

        public BerthingViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            Title = "Berthing";
            ShowSettingsCog = false;
            ShowBackArrow = true;
        }



        #endregion

        public string Directions
        {
            get { return directions; }
            set { Set(ref directions, value); }
        }

        public string Tug
        {
            get { return tug; }
            set { Set(ref tug, value); }
        }

        public string Wharves
        {
            get { return wharves; }
            set { Set(ref wharves, value); }
        }

        public string CargoHandling
        {
            get { return cargoHandling; }
            set { Set(ref cargoHandling, value); }
        }

        public string RepairAndRescue
        {
            get { return repairAndRescue; }
            set { Set(ref repairAndRescue, value); }
        }



        #region Commands

        private RelayCommand saveBerthingCommand;

        /// <summary>
        /// Created on first access and cached afterwards; its can-execute check always returns
        /// true, so the command is never disabled.
        /// </summary>
        public RelayCommand SaveBerthingCommand => saveBerthingCommand ?? (saveBerthingCommand = new RelayCommand(OnSaveBerthing, () => { return true; }));

        private async void OnSaveBerthing()
        {
            // Only this command copies the edits back; if it does not run, the model keeps its
            // earlier values.
            PortInformationModel.Directions = Directions;
            PortInformationModel.Tug = Tug;
            PortInformationModel.Wharves = Wharves;
            PortInformationModel.CargoHandling = CargoHandling;
            PortInformationModel.RepairAndRescue = RepairAndRescue;

            NavigationService.GoBack();
        }

        #endregion
    }
}
