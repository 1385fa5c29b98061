/*
 * Lets the user build a list of photo files for a PhotoLocationModel by picking from the gallery
 * or taking a camera photo, and keeps a running size total against an 8MB limit. AlignPhoto loads
 * the list from the model's paths, and each add or delete recalculates FilesizeUsed, whose setter
 * derives the over-limit flag, the percentages and the usage text the page binds to. Delete and
 * full-screen requests arrive as Messenger messages. Saving copies the chosen paths back into the
 * model only while under the limit, either through the save command or when the user confirms on
 * cancel. Otherwise a toast is shown and kept so that OnDestroy can dispose it.
 */
namespace HNote.Shared
{
    using Acr.UserDialogs;

    using Plugin.Media;

    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Views;
    using System.Diagnostics.Contracts;
    using System.Threading.Tasks;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System;
    using Models;

    using System.IO;
    using GalaSoft.MvvmLight.Messaging;
    using Splat;

    public class PhotosViewModel : PageViewModel
    {
        /// <summary>
        /// Photos currently chosen on the page; changes here reach Model.PhotoFileLocations only
        /// through OnSavePhotos or ShouldSaveBeforeCancel.
        /// </summary>
        public ObservableCollection<PhotoDetailEntry> ChosenPhotos
        {
            get;
            private set;
        }

        /// <summary>
        /// Limit in bytes, 8 * 1024 * 1024, which matches the 8MB shown in MegUsedText.
        /// </summary>
        const long maxFileSize = 8388608;
        readonly IUserDialogs userDialogs;
        /// <summary>
        /// Last over-limit toast shown, held so that OnDestroy can dispose it.
        /// </summary>
        IDisposable toast;
        string recentImage;
        bool photosSelected;
        long filesizeUsed;
        bool exceededMaxFileSize;
        string megUsedText;
        int fileSizePercentage;
        float iOSFileSizePercentage;

        public string RecentImage
        {
            get { return this.recentImage; }
            set { Set(ref recentImage, value); }
        }

        public PhotoLocationModel Model { get; set; }

        public PhotosViewModel(INavigationService navigationService, IUserDialogs userDialogs)
            : base(navigationService)
        {
            this.userDialogs = userDialogs;

            this.ShowSettingsCog = false;
            this.ShowBackArrow = true;
            this.ChosenPhotos = new ObservableCollection<PhotoDetailEntry>();

            // Deletion and full-screen requests come in as messages rather than as commands on
            // this model.
            Messenger.Default.Register<DeletePhotoPubSub>(
                this,
                action =>
                    {
                        this.OnDeletePhoto(action);
                    });
            Messenger.Default.Register<ShowPhotoPubSub>(
                this,
                action =>
                    {
                        this.navigationService.NavigateTo(ViewModelLocator.PhotoFullScreenPagePageKey, action.PhotoLocation);
                    });

            // The collection was just created empty, so this starts false.
            this.PhotosSelected = this.ChosenPhotos.Any();
            this.Title = "Photos";
        }

        public bool PhotosSelected
        {
            get { return this.photosSelected; }
            set { Set(ref photosSelected, value); }
        }

        public long FilesizeUsed
        {
            get { return this.filesizeUsed; }
            set
            {
                this.Set(ref filesizeUsed, value);
                // Only a total strictly greater than the limit blocks saving; exactly 8388608
                // bytes is still allowed.
                this.ExceededMaxFileSize = value > maxFileSize;

                // Percentage of the limit, floored and then clamped to 100: 4194304 bytes gives
                // 50, and 10485760 gives 125, which becomes 100.
                var result = (int)Math.Floor(value / Convert.ToDouble(maxFileSize) * 100);
                this.FileSizePercentage = result > 100 ? 100 : result;
                // The same value as a 0 to 1 fraction rounded to two places, so 50 becomes 0.5.
                this.IOSFileSizePercentage = (float)Math.Round(this.FileSizePercentage / 100.0, 2);
                // Megabytes with two decimals, so 4194304 bytes gives "Using: 4.00MB out of 8MB".
                this.MegUsedText = $"Using: {(value / 1024f / 1024f).ToString("F")}MB out of 8MB";
            }
        }

        public bool ExceededMaxFileSize
        {
            get { return this.exceededMaxFileSize; }
            set { Set(ref exceededMaxFileSize, value); }
        }

        public string MegUsedText
        {
            get { return this.megUsedText; }
            set { Set(ref megUsedText, value); }
        }

        public int FileSizePercentage
        {
            get { return this.fileSizePercentage; }
            set { Set(ref fileSizePercentage, value); }
        }

        public float IOSFileSizePercentage
        {
            get { return this.iOSFileSizePercentage; }
            set { Set(ref iOSFileSizePercentage, value); }
        }

        RelayCommand savePhotoCommand;
        public RelayCommand SavePhotosCommand
        {
            get
            {
                // Created once on first access and reused; can-execute always allows it, so the
                // limit check happens inside OnSavePhotos.
                return this.savePhotoCommand ?? (
                                     this.savePhotoCommand = new RelayCommand(
                                         this.OnSavePhotos,
                                         () => true));
            }
        }

        RelayCommand galleryCommand;
        public RelayCommand GalleryCommand
        {
            get
            {
                return this.galleryCommand ?? (
                                     this.galleryCommand = new RelayCommand(
                                         this.OnGallery,
                                         () => true));
            }
        }

        RelayCommand takePhotoCommand;
        public RelayCommand TakePhotoCommand
        {
            get
            {
                return this.takePhotoCommand ?? (
                                     this.takePhotoCommand = new RelayCommand(
                                         this.OnTakePhoto,
                                         () => true));
            }
        }

        /// <summary>
        /// Removes the entry whose path matches the message only after the user confirms; if
        /// nothing matches, the list is left unchanged. The entry is disposed only after it is
        /// removed and the total is recalculated, so its size no longer counts.
        /// </summary>
        private async void OnDeletePhoto(DeletePhotoPubSub deletePhotoPubSub)
        {
            var result = await this.userDialogs.ConfirmAsync("Are you sure you want to delete this photo?");
            if (result)
            {
                lock(ChosenPhotos)
                {
                    var entry = this.ChosenPhotos.FirstOrDefault(p => p.ImageViewLocation == deletePhotoPubSub.PhotoLocation);

                    if (entry != null)
                    {
                        this.ChosenPhotos.Remove(entry);
                        this.PhotosSelected = this.ChosenPhotos.Any();
                        this.CalculateTotalFileSizeUsage();
                        entry.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds ChosenPhotos from Model.PhotoFileLocations, so Model must be set first. Paths
        /// whose file no longer exists are skipped, which can leave the list shorter than the model
        /// and make HasPhotoCollectionChanged report a change.
        /// </summary>
        public void AlignPhoto()
        {
            this.ChosenPhotos.Clear();

            foreach (var value in this.Model.PhotoFileLocations)
            {
                if (File.Exists(value))
                {
                    this.ChosenPhotos.Add(new PhotoDetailEntry(value));
                }
            }

            this.PhotosSelected = this.ChosenPhotos.Any();
            this.CalculateTotalFileSizeUsage();
        }

        bool isSaving;
        /// <summary>
        /// Replaces the model's paths with the chosen ones in list order and then navigates back.
        /// Over the limit, nothing is copied and only the toast is shown.
        /// </summary>
        void OnSavePhotos()
        {
            if (!this.ExceededMaxFileSize)
            {
                // While this is set, ShouldSaveBeforeCancel skips its prompt and returns true.
                isSaving = true;
                this.Model.PhotoFileLocations.Clear();

                foreach (var value in this.ChosenPhotos)
                {
                    this.Model.PhotoFileLocations.Add(value.ImageViewLocation);
                }

                this.navigationService.GoBack();
                isSaving = false;

                return;
            }

			toast = this.userDialogs.Toast(new ToastConfig("Maximum filesize exceeded, please remove some photos")
				{
					  Duration = TimeSpan.FromSeconds(4),
					  Action = new ToastAction()
				}); //Message for toast is long so im placing in one space
        }

        async void OnGallery()
        {
            if (CrossMedia.Current.IsPickPhotoSupported)
            {
                // Null means the picker was cancelled, and the list is left unchanged.
                var mediaFile = await CrossMedia.Current.PickPhotoAsync();
                if (mediaFile is null)
                {
                    return;
                }

                // Only the path is kept, so the media file is disposed before the entry is built
                // from that path.
                var currentLocation = mediaFile.Path;

                mediaFile.Dispose();
                this.ChosenPhotos.Add(new PhotoDetailEntry(currentLocation));
                this.PhotosSelected = this.ChosenPhotos.Any();
                this.CalculateTotalFileSizeUsage();
            }
            else
            {
                this.userDialogs.Alert("Photo selection not supported", "Gallery Error");
            }
        }

        async void OnTakePhoto()
        {
            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
            {
                // Each capture gets a unique file name from a new GUID and is also saved to the
                // album.
                var mediaFile = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    Directory = "HNote",
                    Name = $"myPhoto_{Guid.NewGuid()}.jpg",
                    SaveToAlbum = true
                });
                if (mediaFile is null)
                {
                    return;
                }
                var currentLocation = mediaFile.Path;
                           
                mediaFile.Dispose();
                this.ChosenPhotos.Add(new PhotoDetailEntry(currentLocation));
                this.PhotosSelected = this.ChosenPhotos.Any();
                this.CalculateTotalFileSizeUsage();
            }
            else
            {
                this.userDialogs.Alert("Camera not available", "Camera Error");
            }
        }

        public void CalculateTotalFileSizeUsage()
        {
            // Goes through the FilesizeUsed setter so that the limit flag and progress values
            // update too; an empty list gives 0.
            this.FilesizeUsed = this.ChosenPhotos.Sum(c => c.filesize);
        }

        /// <summary>
        /// Tells whether leaving may go ahead. It returns true while saving, when nothing changed,
        /// when the user answers No, or after a successful save into the model. It returns false
        /// only when the user chose Yes while over the limit, after showing the toast.
        /// </summary>
        public async Task<bool> ShouldSaveBeforeCancel()
        {
            if (!this.isSaving)
            {
                if (this.HasPhotoCollectionChanged())
                {
                    var result = await this.userDialogs.ConfirmAsync("Would you like to save?", null, "Yes", "No");
                    if (result)
                    {
                        if (!this.ExceededMaxFileSize)
                        {
                            this.Model.PhotoFileLocations.Clear();
                            foreach (var value in this.ChosenPhotos)
                            {
                                this.Model.PhotoFileLocations.Add(value.ImageViewLocation);
                            }

                            return true;
                        }

                     
						toast = this.userDialogs.Toast(new ToastConfig("Maximum filesize exceeded, please remove some photos")
							{
									  Duration = TimeSpan.FromSeconds(4),
									  Action = new ToastAction()
							}); //Message for toast is long so im placing in one space
                        return false;
                    }

                    return true;
                }

                return true;
            }

            return true;
        }

        /// <summary>
        /// After the count check, paths are compared by membership in both directions, so order is
        /// ignored: [a, b] against [b, a] counts as unchanged, while [a, b] against [a, c] fails
        /// the first loop at b.
        /// </summary>
        bool HasPhotoCollectionChanged()
        {
            if (this.ChosenPhotos.Count != this.Model.PhotoFileLocations.Count)
            {
                return true;
            }

            foreach (var photo in this.ChosenPhotos)
            {
                if (this.Model.PhotoFileLocations.FirstOrDefault(p => p == photo.ImageViewLocation) == null)
                {
                    return true;
                }
            }

            foreach (var photo in this.Model.PhotoFileLocations)
            {
                if (this.ChosenPhotos.FirstOrDefault(p => p.ImageViewLocation == photo) == null)
                {
                    return true;
                }
            }

            return false;
        }

        public void OnDestroy()
        {
            if (this.toast != null)
                this.toast.Dispose();
        }
    }
}
