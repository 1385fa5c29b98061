using Acr.UserDialogs;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using HNote.Data;
using HNote.Data.Interfaces;
using HNote.Data.Repositories;
using SQLite.Net.Async;
using SQLite.Net.Interop;

namespace HNote.Shared
{
    /// <summary>
    /// Called by the platform at launch with what only the platform has. Creates the app's
    /// services, registers them under the interfaces the view models ask for, then opens the first
    /// page through CustomAppStart.
    /// </summary>
    public static class AppBootstrapper
    {
        public static ViewModelLocator Start(ISQLitePlatform platform, string databasePath, IExternalFolderLocation externalFolderLocation, INavigationService navigationService)
        {
            var asyncConnection = new SQLiteAsyncConnection(platform, databasePath);
            var repositoryMapper = new RepositoryMapper();

            // Created at once, so that each note repository has registered with the mapper before
            // a note of any type is deleted.
            var checkStatusRepository = new CheckStatusRepository(asyncConnection, platform, databasePath, repositoryMapper);
            var chartRepository = new ChartRepository(asyncConnection, platform, databasePath, repositoryMapper);
            var encRepository = new EncRepository(asyncConnection, platform, databasePath, repositoryMapper);
            var publicationRepository = new PublicationRepository(asyncConnection, platform, databasePath, repositoryMapper);
            var portInformationRepository = new PortInformationRepository(asyncConnection, platform, databasePath, repositoryMapper);
            var marineInformationRepository = new MarineInformationRepository(asyncConnection, platform, databasePath, repositoryMapper);
            var fileHandler = new FileHandler(externalFolderLocation);
            var photoStorage = new PhotoStorage(fileHandler);
            var validationDialog = new ValidationDialog(UserDialogs.Instance);

            SimpleIoc.Default.Register<INavigationService>(() => navigationService);
            SimpleIoc.Default.Register<IRepositoryMapper>(() => repositoryMapper);
            SimpleIoc.Default.Register<ICheckStatusRepository>(() => checkStatusRepository);
            SimpleIoc.Default.Register<IChartRepository>(() => chartRepository);
            SimpleIoc.Default.Register<IEncRepository>(() => encRepository);
            SimpleIoc.Default.Register<IPublicationRepository>(() => publicationRepository);
            SimpleIoc.Default.Register<IPortInformationRepository>(() => portInformationRepository);
            SimpleIoc.Default.Register<IMarineInformationRepository>(() => marineInformationRepository);
            SimpleIoc.Default.Register<IFileHandler>(() => fileHandler);
            SimpleIoc.Default.Register<IPhotoStorage>(() => photoStorage);
            SimpleIoc.Default.Register<IValidationDialog>(() => validationDialog);

            var locator = new ViewModelLocator();
            new CustomAppStart().Start(navigationService);
            return locator;
        }
    }
}
