/*
 * Pairs a display name and view key with a lazily built command that calls a virtual navigation
 * hook. The base hook does nothing, and the photo variant navigates to its view key, passing its
 * photo location model as the parameter.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using HNote.Shared.Models;

namespace HNote.Shared
{
	public abstract class DetailsModelBase
	{
		protected readonly INavigationService navigationService;

		protected DetailsModelBase(INavigationService navigationService, string name, string viewKey)
		{
			this.navigationService = navigationService;
			Name = name;
			ViewKey = viewKey;
		}

		public INavigationService NavigationService
		{
			get
			{
				return navigationService;
			}
		}

		public string Name
		{
			get;
			set;
		}

		public string ViewKey
		{
			get;
			set;
		}

		private RelayCommand navigateToDetailsViewCommand;

		public RelayCommand NavigateToDetailsViewCommand
		{
			// Built on first read and then reused, and its can-execute check always returns true.
			get { return navigateToDetailsViewCommand ?? (navigateToDetailsViewCommand = new RelayCommand(OnNavigateToDetailsView, () => true)); }
		}

		protected virtual async void OnNavigateToDetailsView()
		{
			
		}
	}

	public class PhotoDetailsModel : DetailsModelBase
	{
		public PhotoDetailsModel(INavigationService navigationService, string name, string viewKey) : base(navigationService, name, viewKey)
		{
		}

		public PhotoLocationModel Model { get; set; }

		protected override void OnNavigateToDetailsView()
		{
			NavigationService.NavigateTo(ViewKey, Model);
		}
	}
}
