/*
 * Edits the anchorage and pilotage text of a port information model on a page of its own.
 * Assigning PortInformationModel copies the model's two fields into bindable properties. The save
 * command writes them back into that same model object and goes back, so whoever holds the object
 * sees the edits. Leaving the page by any other route leaves the model unchanged.
 */
namespace HNote.Shared
{
    using GalaSoft.MvvmLight.Command;
    using HNote.Data.Models;
    using GalaSoft.MvvmLight.Views;

    public class AnchoragesViewModel : PageViewModel
    {
        private string anchorages;
        private string pilotage;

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
                // The value must not be null, because the next lines read from it unconditionally.
                this.Set(ref this.portInformationModel, value);

                this.Anchorages = PortInformationModel.Anchorages;
                this.Pilotage = PortInformationModel.Pilotage;

            }
        }



        #endregion

        #region Ctors

        public AnchoragesViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            Title = "Anchorages";
            ShowSettingsCog = false;
            ShowBackArrow = true;
        }



        #endregion

        public string Anchorages
        {
            get { return anchorages; }
            set { Set(ref anchorages, value); }
        }

        public string Pilotage
        {
            get { return pilotage; }
            set { Set(ref pilotage, value); }
        }

        #region Commands

        private RelayCommand saveAnchoragesCommand;

        public RelayCommand SaveAnchoragesCommand => saveAnchoragesCommand ?? (saveAnchoragesCommand = new RelayCommand(OnSaveAnchorages, () => { return true; }));

        private async void OnSaveAnchorages()
        {   
            // Writes into the object that was passed in rather than a copy, and makes no
            // repository call here.
            PortInformationModel.Anchorages = Anchorages;
            PortInformationModel.Pilotage = Pilotage;

            NavigationService.GoBack();
        }

        #endregion

    }
}
