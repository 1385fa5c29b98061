/*
 * A details entry that, when activated, navigates to its view key and passes the port information
 * model as the navigation parameter.
 */
namespace HNote.Shared
{
    using Data.Models;

    using GalaSoft.MvvmLight.Views;

    public class PortInformationDetailsModel : DetailsModelBase
    {
        public PortInformationDetailsModel(INavigationService navigationService, string name, string viewKey) 
            : base(navigationService, name, viewKey)
        {
        }

        /// <summary>
        /// Set this before navigation, because it is passed on as the parameter.
        /// </summary>
        public PortInformationHNoteModel PortInformationModel { get; set; }

        protected override void OnNavigateToDetailsView()
        {
            this.NavigationService.NavigateTo(this.ViewKey, this.PortInformationModel);
        }
    }
}
