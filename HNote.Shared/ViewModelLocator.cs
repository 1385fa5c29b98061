/*
 * Sets up the dependency container and exposes each page's view model for binding. The constructor
 * points CommonServiceLocator at SimpleIoc.Default and registers the view model types plus the
 * email client, user repository and dialogs service, so it must run before any getter is read.
 * Each getter resolves through the container, which creates an unkeyed instance on first request
 * and returns that same instance afterwards, so every visit to a page shares one view model. The
 * string constants are page keys passed to navigation calls, such as PhotosPageKey in
 * ChartViewModel.
 */
using Acr.UserDialogs;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using HNote.Data.Interfaces;
using HNote.Data.Repositories;
using CommonServiceLocator;

namespace HNote.Shared
{
    public class ViewModelLocator
    {
        /// <summary>
        /// Page identifiers for navigation calls; the string value, not the constant's name, is
        /// what gets matched.
        /// </summary>
        public const string EulaPageKey = "EulaPage";
        public const string UserDetailsPageKey = "UserDetailsPage";
        public const string SpringBoardPageKey = "SpringBoardPage";
        public const string ChartPageKey = "ChartPage";
        public const string EncPageKey = "EncPage";
        public const string PublicationPageKey = "PublicationPage";
        public const string PortInformationPageKey = "PortInformationPage";
        public const string BerthingPageKey = "BerthingPage";
        public const string PhotosPageKey = "PhotosPage";
        public const string AnchoragesPageKey = "AnchoragesPage";
        public const string SupplyPageKey = "SupplyPage";
        public const string CheckStatusKey = "CheckStatusPage";
        public const string MarineInformationPageKey = "MarineInformationPage";
        public const string DraftPageKey = "DraftPage";
        public const string SubmittedPageKey = "SubmittedPage";
        public const string PhotoFullScreenPagePageKey = "PhotoFullScreenPage";

        public ViewModelLocator()
        {
            // Makes ServiceLocator.Current resolve from SimpleIoc.Default, which every getter
            // below relies on.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            SimpleIoc.Default.Register<SpringBoardViewModel>();
            // Registering a concrete type lets SimpleIoc build it through its constructor,
            // resolving each parameter from the container. ChartViewModel therefore needs its
            // navigation, dialog, validation, repository, email and photo storage services
            // registered before the Chart getter is first read.
            SimpleIoc.Default.Register<ChartViewModel>();
            SimpleIoc.Default.Register<EulaViewModel>();
            SimpleIoc.Default.Register<UserDetailsViewModel>();
            SimpleIoc.Default.Register<EncViewModel>();
            SimpleIoc.Default.Register<PublicationViewModel>();
            SimpleIoc.Default.Register<PortInformationViewModel>();
            SimpleIoc.Default.Register<BerthingViewModel>();
            SimpleIoc.Default.Register<PhotosViewModel>();
            SimpleIoc.Default.Register<AnchoragesViewModel>();
            SimpleIoc.Default.Register<SupplyViewModel>();
            SimpleIoc.Default.Register<CheckStatusViewModel>();
            SimpleIoc.Default.Register<MarineInformationViewModel>();
            SimpleIoc.Default.Register<FullScreenImageViewModel>();
       

            SimpleIoc.Default.Register<IEmailClient, EmailClient>();

            SimpleIoc.Default.Register<IUserRepository, UserRepository>();
            // A factory registration: the lambda supplies the library's shared dialogs object when
            // the service is first resolved.
            SimpleIoc.Default.Register<IUserDialogs>(() => UserDialogs.Instance);
        }

        public SpringBoardViewModel SpringBoard
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SpringBoardViewModel>();
            }
        }

        /// <summary>
        /// Because this instance is shared, loading a note into it overwrites what the previous
        /// note left, and ChartViewModel's ChartModel setter clears its photo state on each load.
        /// </summary>
        public ChartViewModel Chart
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ChartViewModel>();
            }
        }

        public EulaViewModel Eula
        {
            get
            {
                return ServiceLocator.Current.GetInstance<EulaViewModel>();
            }
        }

        public UserDetailsViewModel UserDetails
        {
            get
            {
                return ServiceLocator.Current.GetInstance<UserDetailsViewModel>();
            }
        }

        public EncViewModel Enc
        {
            get
            {
                return ServiceLocator.Current.GetInstance<EncViewModel>();
            }
        }

        public PublicationViewModel Publication
        {
            get
            {
                return ServiceLocator.Current.GetInstance<PublicationViewModel>();
            }
        }

        public PortInformationViewModel PortInformation
        {
            get
            {
                return ServiceLocator.Current.GetInstance<PortInformationViewModel>();
            }
        }

        public BerthingViewModel Berthing
        {
            get
            {
                return ServiceLocator.Current.GetInstance<BerthingViewModel>();
            }
        }

        public PhotosViewModel Photos
        {
            get
            {
                return ServiceLocator.Current.GetInstance<PhotosViewModel>();
            }
        }

        public AnchoragesViewModel Anchorages
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AnchoragesViewModel>();
            }
        }

        public SupplyViewModel Supply
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SupplyViewModel>();
            }
        }

        public CheckStatusViewModel CheckStatus
        {
            get
            {
                return ServiceLocator.Current.GetInstance<CheckStatusViewModel>();
            }
        }

        public MarineInformationViewModel MarineInformation
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MarineInformationViewModel>();
            }
        }

        /// <summary>
        /// Exposed under the name PhotoFullScreen, but resolves FullScreenImageViewModel.
        /// </summary>
        public FullScreenImageViewModel PhotoFullScreen
        {
            get
            {
                return ServiceLocator.Current.GetInstance<FullScreenImageViewModel>();
            }
        }

        public static void Cleanup()
        {
        }
    }
}
