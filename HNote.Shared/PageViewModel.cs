/*
 * Base class for the page view models, holding the page title, the toolbar flags for the settings
 * cog and back arrow, and shared commands that open settings or go back. It also deletes the
 * temporary selected-photo files, which EncViewModel calls after a save.
 */
using System;
using System.IO;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;

namespace HNote.Shared
{
    public abstract class PageViewModel : ViewModelBase
    {
        #region Fields

        protected readonly INavigationService navigationService;
        private bool showSettingsCog;
        private bool showBackArrow;
        private string title = string.Empty;

        #endregion

        #region Ctor

        protected PageViewModel(INavigationService navigationService)
        {
            this.navigationService = navigationService;
        }

        #endregion

        #region Properties

        public INavigationService NavigationService
        {
            get { return navigationService; }
        }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                // Set raises PropertyChanged only when the value actually changes.
                Set(ref title, value);
            }
        }

        public bool ShowSettingsCog
        {
            get { return showSettingsCog; }
            set { Set(ref showSettingsCog, value); }


        }

        public bool ShowBackArrow
        {
            get { return showBackArrow; }
            set { Set(ref showBackArrow, value); }
        }

        #endregion

        #region Commands

        private RelayCommand openSettings;
        /// <summary>
        /// Commands are created on first access and then reused; their can-execute check always
        /// returns true.
        /// </summary>
        public RelayCommand OpenSettings
        {
            get
            {
                return openSettings ?? (openSettings = new RelayCommand(OnOpenSettings, () => true));
            }
        }

        private RelayCommand goBack;
        public RelayCommand GoBack
        {
            get
            {
                return goBack ?? (goBack = new RelayCommand(OnGoBack, () => true));
            }
        }
        #endregion

        #region Methods

        public void OnOpenSettings()
        {
            // Settings and the user's details share UserDetailsPage, the same page EulaViewModel
            // opens after acceptance.
            NavigationService.NavigateTo("UserDetailsPage");
        }

        private void OnGoBack()
        {
            NavigationService.GoBack();
        }


        /// <summary>
        /// Removes the files left in the selected photos folder
        /// </summary>
        protected void SelectedPhotosCleanUp()
        {
            // The folder is HNote/Selected under the user's Personal folder.
            string selectedPhotoStoragePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "HNote", "Selected");

            // A missing folder means there is nothing to delete.
            if (Directory.Exists(selectedPhotoStoragePath))
            {
                // Only files directly in the folder are listed; subfolders and their contents are
                // not touched.
                string[] selectedPhotos = Directory.GetFiles(selectedPhotoStoragePath);

                foreach (var photo in selectedPhotos)
                {
                    if (File.Exists(photo))
                    {
                        File.Delete(photo);
                    }
                }
            }

        }

        #endregion
    }
}
