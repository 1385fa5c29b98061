/*
 * Drives the chart H-Note form: it loads a model for creating or editing, spreads its fields
 * across its own properties and three child view models, then gathers them back, validates, stores
 * photos and the record, and emails it. The ChartModel setter is the one load path and
 * PopulateModel the one gather path, so every field has to appear in both. Photos loaded from
 * storage are remembered in existingPhotos so that a later save keeps their ids. Submit runs
 * populate, validate, confirm, save, send and status update in that order. SaveOnCancel runs
 * populate and save without validating.
 */
namespace HNote.Shared
{
    using Acr.UserDialogs;
    using FluentValidation;
    using FluentValidation.Results;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Views;
    using HNote.Core.Validators;
    using HNote.Data;
    using HNote.Data.Interfaces;
    using HNote.Data.Models;
    using HNote.Shared.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;

    public class ChartViewModel : PageViewModel, IOpenPhoto
    {
        /// <summary>
        /// Validate runs only this validator's "chart" rule set.
        /// </summary>
        private readonly ChartHNoteValidator chartHNoteValidator = new ChartHNoteValidator();

        private readonly IUserDialogs userDialogs;
        private readonly IValidationDialog validationDialog;
        private IDisposable toast;
        private IProgressDialog dialog;
        
        private readonly ICheckStatusRepository checkStatusRepository;
        private readonly IChartRepository chartRepository;
        private readonly IEmailClient emailClient;
        private readonly IPhotoStorage photoStorage;

        #region Display properties
        private bool isEditMode;
        public bool IsEditMode
        {
            get
            {
                return isEditMode;
            }

            set
            {
                this.Set(ref this.isEditMode, value);
            }
        }

        /// <summary>
        /// True for the whole of OnSubmit, so ShouldSaveBeforeCancel offers no save prompt while a
        /// submit is under way.
        /// </summary>
        private bool isSaving;

        private ChartHNoteModel chartModel;
        public ChartHNoteModel ChartModel
        {
            get
            {
                return chartModel;
            }

            set
            {
                // Set returns false when the same instance is assigned again, and the form then
                // keeps whatever was edited instead of reloading.
                var change = this.Set(ref this.chartModel, value);
                if (change)
                {
                    // Affects holds prefix, number and suffix joined by commas, the format
                    // PopulateModel writes. For example, "A,1234,B" gives Prefix "A", Number
                    // "1234" and Suffix "B". The string needs at least three parts, or the
                    // indexing throws.
                    var affects = ChartModel.Affects.Split(',');
                    this.Prefix = affects[0];
                    this.Number = affects[1];
                    this.Suffix = affects[2];
                    this.Edition = ChartModel.Edition;

                    //photos
                    this.existingPhotos = new Dictionary<string, int>();
                    this.PhotoModel.PhotoFileLocations.Clear();
                    foreach (var photo in ChartModel.Photos)
                    {
                        var loadedPhoto = this.photoStorage.RetrievePhoto(photo.FileLocation);
                        this.PhotoModel.PhotoFileLocations.Add(loadedPhoto);
                        this.existingPhotos.Add(loadedPhoto,photo.Id);
                    }

                    //nmdate
                    this.NmViewModel.NmWeek = ChartModel.NmWeek;
                    this.NmViewModel.NmYear = ChartModel.NmYear;

                    //objloc
                    this.ObjectLocationViewModel.SelectedLat = string.IsNullOrEmpty(ChartModel.LatDirection)
                        ? "N"
                        : ChartModel.LatDirection;
                    this.ObjectLocationViewModel.LatDegrees = ChartModel.LatDegrees;
                    this.ObjectLocationViewModel.LatMinutes = ChartModel.LatMinutes;
                    this.ObjectLocationViewModel.LatDecimal = ChartModel.LatDecimal;
                    this.ObjectLocationViewModel.SelectedLong = string.IsNullOrEmpty(ChartModel.LongDirection)
                        ? "W"
                        : ChartModel.LongDirection;
                    this.ObjectLocationViewModel.LongDegrees = ChartModel.LongDegrees;
                    this.ObjectLocationViewModel.LongMinutes = ChartModel.LongMinutes;
                    this.ObjectLocationViewModel.LongDecimal = ChartModel.LongDecimal;

                    //obsnamesource
                    this.SupportingViewModel.Observation = ChartModel.Observation;
                    this.SupportingViewModel.NamedSource = ChartModel.NamedSource;
                }
            }
        }

        /// <summary>
        /// Created once in the constructor and refilled, not replaced, on every model load, so
        /// bindings to these objects stay attached.
        /// </summary>
        public NmViewModel NmViewModel;

        public ObjectLocationViewModel ObjectLocationViewModel;

        public SupportingViewModel SupportingViewModel;

        /// <summary>
        /// Handed to the photos page by reference in OnOpenPhotos, so PopulateModel reads whatever
        /// location list that object holds when saving.
        /// </summary>
        public PhotoLocationModel PhotoModel
        {
            get;
            set;
        }


        private string number = string.Empty;
        public string Number
        {
            get
            {
                return number;
            }

            set
            {
                this.Set(ref this.number, value);
            }
        }

        private string prefix = string.Empty;
        public string Prefix
        {
            get
            {
                return prefix;
            }

            set
            {
                this.Set(ref this.prefix, value);
            }
        }

        private string suffix = string.Empty;
        public string Suffix
        {
            get
            {
                return suffix;
            }

            set
            {
                this.Set(ref this.suffix, value);
            }
        }

        private string edition = string.Empty; 
        public string Edition
        {
            get
            {
                return edition;
            }

            set
            {
                this.Set(ref this.edition, value);
            }
        }

        #endregion

        #region Data management

        /// <summary>
        /// Maps each location string returned by RetrievePhoto to that photo's stored id;
        /// PopulateModel uses it to tell kept photos from new ones.
        /// </summary>
        private Dictionary<string,int> existingPhotos = new Dictionary<string, int>();


        public ChartViewModel(INavigationService navigationService, IUserDialogs userDialogs, IValidationDialog validationDialog,  
            ICheckStatusRepository hNoteRepository, IChartRepository chartHNoteRepository, IEmailClient emailClient, IPhotoStorage photoStorage) : base(navigationService)
        {
            // Only these two dependencies are checked; the repositories, email client and photo
            // storage are stored as given.
            if (userDialogs == null)
            {
                throw new ArgumentNullException(nameof(userDialogs));
            }
            if (validationDialog == null)
            {
                throw new ArgumentNullException(nameof(validationDialog));
            }

            this.userDialogs = userDialogs;
            this.validationDialog = validationDialog;

            this.checkStatusRepository = hNoteRepository;
            this.chartRepository = chartHNoteRepository;
            this.emailClient = emailClient;
            this.photoStorage = photoStorage;

            this.Title = "Chart";
            this.ShowSettingsCog = true;
            this.ShowBackArrow = true;


            this.NmViewModel = new NmViewModel();
            this.ObjectLocationViewModel = new ObjectLocationViewModel(userDialogs);
            this.SupportingViewModel = new SupportingViewModel();

            this.PhotoModel = new PhotoLocationModel();
        }

        #endregion

        #region Commands

        private RelayCommand cancelCommand;
        public RelayCommand CancelCommand => this.cancelCommand ?? (this.cancelCommand = new RelayCommand(this.OnCancel, () => { return true; }));

        private RelayCommand submitCommand;
        public RelayCommand SubmitCommand => this.submitCommand ?? (this.submitCommand = new RelayCommand(this.OnSubmit, () => { return true; }));

        private RelayCommand openPhotoCommand;
        public RelayCommand OpenPhotoCommand => this.openPhotoCommand ?? (this.openPhotoCommand = new RelayCommand(this.OnOpenPhotos, () => { return true; }));

        /// <summary>
        /// IsEditMode false makes Save insert rather than update.
        /// </summary>
        public void CreateModel()
        {
            this.ChartModel = new ChartHNoteModel();
            this.IsEditMode = false;
        }

        /// <summary>
        /// The caller cannot await this; the form fills in, and IsEditMode turns true, only when
        /// the repository load finishes, which makes Save update instead of insert.
        /// </summary>
        public async void EditModel(Guid id)
        {
            this.ChartModel = await this.chartRepository.Get(id);
            this.IsEditMode = true;
        }

        /// <summary>
        /// Returns the user's Yes/No answer, or false without asking while a submit is in progress.
        /// </summary>
        public async Task<bool> ShouldSaveBeforeCancel()
        {            
            if (!this.isSaving)
            {
                return await userDialogs.ConfirmAsync("Would you like to save the H-Note?", null, "Yes", "No");
                
            }

            return false;
        }

        /// <summary>
        /// Saves without running Validate, so incomplete notes are stored as they are. The
        /// half-second delay keeps the loading dialog on screen briefly. Finally hides the dialog
        /// even if Save throws, and the exception still reaches the caller.
        /// </summary>
        public async Task SaveOnCancel(bool showToast)
        {
            PopulateModel();
            this.dialog = this.userDialogs.Loading("Saving H-Note");
            this.dialog.Show();
            try
            {
                await this.Save();
                await Task.Delay(500);
            }
            finally
            {
                this.dialog.Hide();
            }
        }

        /// <summary>
        /// Copies every form value back into the existing ChartModel, the reverse of the ChartModel
        /// setter, so ChartModel must already be set.
        /// </summary>
        private void PopulateModel()
        {
            //Affects
            var builder = new StringBuilder();
            builder.Append(this.Prefix);
            builder.Append(',');
            builder.Append(this.Number);
            builder.Append(',');
            builder.Append(this.Suffix);
            this.ChartModel.Affects = builder.ToString();

            //Edition
            this.ChartModel.Edition = this.Edition;


            //NMDates
            this.ChartModel.NmWeek = NmViewModel.NmWeek;
            this.ChartModel.NmYear = NmViewModel.NmYear;

            //Photos
            this.ChartModel.Photos.Clear();
            foreach (var location in this.PhotoModel.PhotoFileLocations)
            {
                if (this.existingPhotos.ContainsKey(location))
                {
                    var existingPhoto = new PhotoModel {Id = this.existingPhotos[location], HNoteId = ChartModel.HNoteId, FileLocation = location};

                    this.ChartModel.Photos.Add(existingPhoto);
                }
                else
                {
                    this.ChartModel.Photos.Add(new PhotoModel { FileLocation = location });
                }
            }

            //Object loc
            this.ChartModel.LatDirection = ObjectLocationViewModel.SelectedLat;
            this.ChartModel.LatDegrees = ObjectLocationViewModel.LatDegrees;
            this.ChartModel.LatMinutes = ObjectLocationViewModel.LatMinutes;
            this.ChartModel.LatDecimal = ObjectLocationViewModel.LatDecimal;
            this.ChartModel.LongDirection = ObjectLocationViewModel.SelectedLong;
            this.ChartModel.LongDegrees = ObjectLocationViewModel.LongDegrees;
            this.ChartModel.LongMinutes = ObjectLocationViewModel.LongMinutes;
            this.ChartModel.LongDecimal = ObjectLocationViewModel.LongDecimal;

            //Observation/Source
            this.ChartModel.Observation = SupportingViewModel.Observation;
            this.ChartModel.NamedSource = SupportingViewModel.NamedSource;
        }

        private async Task Delete(ChartHNoteModel model)
        {
            await this.chartRepository.Delete(model);
        }

        private async Task Save()
        {

            //check update or insert
            var id = ChartModel.Id != Guid.Empty ? ChartModel.Id : Guid.NewGuid();

            //need to save the photos
            foreach (var photo in ChartModel.Photos)
            {  
                // Each location is replaced by what StorePhoto returns, so after saving the model
                // holds stored locations rather than the ones picked on the form.
                photo.FileLocation = await photoStorage.StorePhoto(photo, id);
            }

            // In edit mode the model is updated under its own Id; otherwise the generated id is
            // assigned just before the insert.
            if (this.IsEditMode)
            { 
                await chartRepository.Update(ChartModel);
            }
            else
            {
                ChartModel.Id = id;
                await chartRepository.Insert(ChartModel);
            }

            SelectedPhotosCleanUp();

        }

        private void OnCancel()
        {
            this.NavigationService.GoBack();
        }

        private async void OnSubmit()
        {
            // Set first so that a cancel prompt raised during the awaits below is skipped; it is
            // reset at the end on every path, including failed validation or a No answer.
            isSaving = true;
            PopulateModel();
            // On failure Validate has already shown the errors, and nothing is saved.
            if (Validate(ChartModel))
            {
                var confirm = await this.userDialogs.ConfirmAsync("Do you want to submit the H-Note now?",null,"Yes","No");
                if (confirm)
                {
                    this.dialog = this.userDialogs.Loading("Submitting H-Note");
                    this.dialog.Show();
                    try
                    {
                        // The note is saved before sending, so it stays stored even if the email
                        // is not sent.
                        await this.Save();
                        bool success = await
                            this.emailClient.SendEmailChartHnote(this.ChartModel);

                        // Only a successful send marks the note's status record Submitted;
                        // otherwise a toast is shown instead, and the page still navigates back.
                        if (success)
                        {
                            var hnoteStatus = await checkStatusRepository.Get(ChartModel.HNoteId);
                            hnoteStatus.HNoteStatus = Status.Submitted;
                            await checkStatusRepository.UpdateHNoteStatusAsync(hnoteStatus);
                        }
                        else
                        {
                            this.toast = userDialogs.Toast(new ToastConfig("No email service available") { Duration = TimeSpan.FromSeconds(4) });
                        }

                        this.dialog.Hide();

                        this.NavigationService.GoBack();
                    }
                    catch (Exception ex)
                    {
                        // A failed save or send keeps the page open with what was entered.
                        this.dialog.Hide();
                        this.toast = userDialogs.Toast(new ToastConfig("Failed to submit H-Note" + Environment.NewLine + ex.Message) { Duration = TimeSpan.FromSeconds(4) });
                    }
                }
            }

            this.isSaving = false;
        }

        /// <summary>
        /// Disposes only the latest toast and loading dialog, since earlier ones were overwritten
        /// in their fields.
        /// </summary>
        public void OnDestroy()
        {
            if (this.toast != null)
            {
                this.toast.Dispose();
            }
            if (this.dialog != null)
            {
                this.dialog.Dispose();
            }
        }

        /// <summary>
        /// Lists each error message on its own line under one heading; the text starts with a line
        /// break because one is added before every message.
        /// </summary>
        private bool Validate(ChartHNoteModel chartHNoteModel)
        {
            var res = chartHNoteValidator.Validate(chartHNoteModel, ruleSet: "chart");

            if (!res.IsValid)
            {
                var sb = new StringBuilder();

                foreach (var fail in res.Errors)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append(fail.ErrorMessage);
                }

                this.toast = validationDialog.Toast("Validation Errors:", sb.ToString());
            }

            return res.IsValid;
        }

        /// <summary>
        /// Passes PhotoModel itself as the navigation parameter to the page registered under
        /// PhotosPageKey.
        /// </summary>
        private void OnOpenPhotos()
        {
            NavigationService.NavigateTo(ViewModelLocator.PhotosPageKey, this.PhotoModel);
        }
        #endregion

    }
}
