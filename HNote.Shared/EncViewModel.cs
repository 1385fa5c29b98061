/*
 * Backs the ENC H-Note page, where a report is created or edited, saved and submitted. CreateModel
 * or EditModel must be called first, because the EncModel setter copies the report into the child
 * view models and the photo list, and PopulateModel later copies them back before validation or
 * saving. Submitting validates the report, asks for confirmation, saves it with its photos, emails
 * it and marks the report Submitted only when the email succeeds. Leaving the page can instead
 * save through ShouldSaveBeforeCancel and SaveOnCancel, which share the isSaving flag with the
 * submit path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FluentValidation;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using HNote.Core.Validators;
using HNote.Data;
using HNote.Data.Interfaces;
using HNote.Data.Models;
using HNote.Shared.Models;

namespace HNote.Shared
{
    public class EncViewModel : PageViewModel, IOpenPhoto
    {
        #region Fields

        /// <summary>
        /// Only dialogs and validationDialog are null-checked in the constructor; the repositories,
        /// email client and photo storage are stored as given.
        /// </summary>
        private readonly IUserDialogs dialogs;
        private readonly IValidationDialog validationDialog;
        /// <summary>
        /// Holds the most recent toast and loading dialog so that OnDestroy can dispose them; each
        /// new one overwrites the previous reference.
        /// </summary>
        private IDisposable toast;
        private IProgressDialog dialog;
        private readonly ICheckStatusRepository checkStatusRepository;
        private readonly IEncRepository encRepository;
        private readonly IEmailClient emailClient;
        private readonly IPhotoStorage photoStorage;

        private readonly EncHNoteValidator encHNoteValidator = new EncHNoteValidator();
        private bool isEditMode;
        /// <summary>
        /// True for the whole of OnSubmit, so that ShouldSaveBeforeCancel does not offer a second
        /// save while a submit is running.
        /// </summary>
        private bool isSaving;
        private EncHNoteModel encModel;
        public NmViewModel NmViewModel;
        public ObjectLocationViewModel ObjectLocationViewModel;
        public SupportingViewModel SupportingViewModel;
        

        private string encAffected = string.Empty;

        /// <summary>
        /// Maps each photo location loaded with the report to its stored photo Id, so PopulateModel
        /// can tell loaded photos from newly added ones.
        /// </summary>
        private Dictionary<string, int> existingPhotos = new Dictionary<string, int>();
        #endregion

        #region Ctor

        public EncViewModel(
            INavigationService navigationService,
            IUserDialogs dialogs,
            IValidationDialog validationDialog,
            ICheckStatusRepository hNoteRepository,
            IEncRepository encHNoteRepository,
            IEmailClient emailClient,
            IPhotoStorage photoStorage)
            : base(navigationService)
        {
            if (dialogs == null)
            {
                throw new ArgumentNullException("dialogs");
            }

            if (validationDialog == null)
            {
                throw new ArgumentNullException("validationDialog");
            }

            this.dialogs = dialogs;
            this.validationDialog = validationDialog;
            checkStatusRepository = hNoteRepository;
            this.encRepository = encHNoteRepository;
            this.emailClient = emailClient;
            this.photoStorage = photoStorage;

            Title = "ENC";
            ShowSettingsCog = true;
            ShowBackArrow = true;

            NmViewModel = new NmViewModel();
            ObjectLocationViewModel = new ObjectLocationViewModel(this.dialogs);
            SupportingViewModel = new SupportingViewModel();

            PhotoModel = new PhotoLocationModel();
        }

        #endregion

        #region Properties

        public bool IsEditMode
        {
            get { return isEditMode; }
            set { Set(ref isEditMode, value); }
        }

        public EncHNoteModel EncModel
        {
            get
            {
                return encModel;
            }

            set
            {
                // The fan-out runs only when Set reports a change, so assigning the same model
                // again leaves the edited child values alone.
                if (Set(ref encModel, value))
                {
                    EncAffected = EncModel.Affects;

                    // A new map and the same cleared list are used, so photos from a previously
                    // loaded report are dropped while the PhotoModel instance handed to PhotosPage
                    // stays the same.
                    existingPhotos = new Dictionary<string, int>();

                    PhotoModel.PhotoFileLocations.Clear();

                    foreach (var photo in EncModel.Photos)
                    {
                        string fileLocation = photoStorage.RetrievePhoto(photo.FileLocation);
                        PhotoModel.PhotoFileLocations.Add(fileLocation);
                        // Dictionary.Add throws if two stored photos resolve to the same location.
                        existingPhotos.Add(fileLocation, photo.Id);
                    }

                    NmViewModel.NmWeek = EncModel.NmWeek;
                    NmViewModel.NmYear = EncModel.NmYear;

                    // An empty or null direction shows as "N" for latitude and "W" for longitude;
                    // PopulateModel then writes that default back to the model.
                    ObjectLocationViewModel.SelectedLat = string.IsNullOrEmpty(EncModel.LatDirection) ? "N" : EncModel.LatDirection;
                    ObjectLocationViewModel.LatDegrees = EncModel.LatDegrees;
                    ObjectLocationViewModel.LatMinutes = EncModel.LatMinutes;
                    ObjectLocationViewModel.LatDecimal = EncModel.LatDecimal;

                    ObjectLocationViewModel.SelectedLong = string.IsNullOrEmpty(EncModel.LongDirection) ? "W" : EncModel.LongDirection;
                    ObjectLocationViewModel.LongDegrees = EncModel.LongDegrees;
                    ObjectLocationViewModel.LongMinutes = EncModel.LongMinutes;
                    ObjectLocationViewModel.LongDecimal = EncModel.LongDecimal;

                    SupportingViewModel.Observation = EncModel.Observation;
                    SupportingViewModel.NamedSource = EncModel.NamedSource;
                }
            }
        }

        public PhotoLocationModel PhotoModel { get; set; }

        public string EncAffected
        {
            get { return encAffected; }
            set { Set(ref encAffected, value); }
        }

        #endregion

        #region Commands

        private RelayCommand cancelCommand;
        public RelayCommand CancelCommand
        {
            get { return cancelCommand ?? (cancelCommand = new RelayCommand(OnCancel, () => true)); }
        }

        private RelayCommand submitCommand;
        public RelayCommand SubmitCommand
        {
            get
            {
                return submitCommand ?? (submitCommand = new RelayCommand(OnSubmit, () => true));
            }
        }

        private RelayCommand openPhotoCommand;
        public RelayCommand OpenPhotoCommand
        {
            get
            {
                return openPhotoCommand ?? (openPhotoCommand = new RelayCommand(OnOpenPhotos, () => true));
            }
        }

        public void CreateModel()
        {
            EncModel = new EncHNoteModel();
            IsEditMode = false;
        }

        /// <summary>
        /// The report is loaded asynchronously, so the page shows it only after the repository
        /// returns; IsEditMode makes Save update rather than insert.
        /// </summary>
        public async void EditModel(Guid id)
        {
            EncModel = await encRepository.Get(id);

            IsEditMode = true;
        }

        /// <summary>
        /// Returns false without asking while a submit is in progress, and otherwise returns the
        /// user's Yes/No answer.
        /// </summary>
        public async Task<bool> ShouldSaveBeforeCancel()
        {
            if (!isSaving)
            {
                return await dialogs.ConfirmAsync("Would you like to save the H-Note?", null, "Yes", "No");
            }

            return false;
        }



        /// <summary>
        /// Copies the page into the model and saves it without validating first. The loading dialog
        /// is hidden in the finally block even if Save throws, and the exception then reaches the
        /// caller.
        /// </summary>
        public async Task SaveOnCancel(bool showToast)
        {
            PopulateModel();
            dialog = dialogs.Loading("Saving H-Note");

            dialog.Show();
            try
            {
                await Save();
                // Keeps the loading dialog showing for a further half second after the save
                // completes.
                await Task.Delay(500);
            }
            finally
            {
                dialog.Hide();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes every edited value back into EncModel and must run before Validate or Save.
        /// </summary>
        private void PopulateModel()
        {
            EncModel.Affects = EncAffected;

            EncModel.NmWeek = NmViewModel.NmWeek;
            EncModel.NmYear = NmViewModel.NmYear;

            // The photo collection is rebuilt from the current file list, so photos removed on the
            // photos page are simply left out.
            EncModel.Photos.Clear();
            foreach (string fileLocation in PhotoModel.PhotoFileLocations)
            {
                if (existingPhotos.ContainsKey(fileLocation))
                {
                    // A location that came from the loaded report keeps its stored Id and HNoteId.
                    EncModel.Photos.Add(new PhotoModel
                    {
                        Id = existingPhotos[fileLocation],
                        HNoteId = EncModel.HNoteId,
                        FileLocation = fileLocation
                    });
                }
                else
                {
                    // A location not seen at load time is new and carries only its file location.
                    EncModel.Photos.Add(new PhotoModel { FileLocation = fileLocation });    
                }
            }

            EncModel.LatDirection = ObjectLocationViewModel.SelectedLat;
            EncModel.LatDegrees = ObjectLocationViewModel.LatDegrees;
            EncModel.LatMinutes = ObjectLocationViewModel.LatMinutes;
            EncModel.LatDecimal = ObjectLocationViewModel.LatDecimal;

            EncModel.LongDirection = ObjectLocationViewModel.SelectedLong;
            EncModel.LongDegrees = ObjectLocationViewModel.LongDegrees;
            EncModel.LongMinutes = ObjectLocationViewModel.LongMinutes;
            EncModel.LongDecimal = ObjectLocationViewModel.LongDecimal;

            EncModel.Observation = SupportingViewModel.Observation;
            EncModel.NamedSource = SupportingViewModel.NamedSource;
        }

        private async Task Delete(EncHNoteModel model)
        {
            await encRepository.Delete(model);
        }

        /// <summary>
        /// Picks the report Id before storing photos so that new photos are stored under the same
        /// Id the report is inserted with; an edited report keeps its existing Id.
        /// </summary>
        private async Task Save()
        {
            var guid = EncModel.Id != Guid.Empty 
                            ? EncModel.Id 
                            : Guid.NewGuid();

            foreach (var photoModel in EncModel.Photos)
            {
                // Each photo's FileLocation is replaced by the location StorePhoto returns.
                photoModel.FileLocation = await photoStorage.StorePhoto(photoModel, guid);
            }

            if (IsEditMode)
            {
                await encRepository.Update(EncModel);
            }
            else
            {
                EncModel.Id = guid;

                await encRepository.Insert(EncModel);
            }

            // Runs only after the repository write succeeds, so a failed save leaves the selected
            // photo files in place.
            SelectedPhotosCleanUp();
        }

        private void OnCancel()
        {

            NavigationService.GoBack();
        }

        /// <summary>
        /// The confirmation prompt sits outside the try block. A failed validation or a No answer
        /// only clears isSaving and keeps the page open.
        /// </summary>
        private async void OnSubmit()
        {
            isSaving = true;
            PopulateModel();

            if (Validate(EncModel))
            {
                var confirm = await dialogs.ConfirmAsync("Do you want to submit the H-Note now?", null, "Yes", "No");

                if (confirm)
                {
                    dialog = dialogs.Loading("Submitting H-Note");

                    dialog.Show();

                    try
                    {
                        await Save();

                        // The report is already saved at this point, so a false result or an
                        // exception here still leaves the saved report behind.
                        var result = await emailClient.SendEmailEncHnote(EncModel);

                        if (result)
                        {
                            // The status is set to Submitted only when the email client reports success; on
                            // failure the report stays saved with its status unchanged.
                            var hNoteStatusModel = await checkStatusRepository.Get(EncModel.HNoteId);

                            hNoteStatusModel.HNoteStatus = Status.Submitted;

                            await checkStatusRepository.UpdateHNoteStatusAsync(hNoteStatusModel);
                        }
                        else
                        {
                            toast = dialogs.Toast(new ToastConfig("No email service available")
                            {
                                Duration = TimeSpan.FromSeconds(4)
                            });
                        }

                        dialog.Hide();

                        // The page is left after both a successful send and a "No email service
                        // available" result.
                        NavigationService.GoBack();
                    }
                    catch (Exception ex)
                    {
                        // A failed save or send keeps the page open with what was entered.
                        dialog.Hide();
                        toast = dialogs.Toast(new ToastConfig("Failed to submit H-Note" + Environment.NewLine + ex.Message) { Duration = TimeSpan.FromSeconds(4) });
                    }
                }
            }

            isSaving = false;


        }

        private void OnOpenPhotos()
        {
            NavigationService.NavigateTo("PhotosPage", PhotoModel);
        }

        private bool Validate(EncHNoteModel encHNoteModel)
        {
            // Only the rules in the "enc" rule set are applied.
            var validationResult = encHNoteValidator.Validate(encHNoteModel, ruleSet: "enc");

            if (!validationResult.IsValid)
            {
                var validationErrors = new StringBuilder();
                foreach (var failure in validationResult.Errors)
                {
                    // Each failure message is written on its own line under the "Validation
                    // Errors:" heading.
                    validationErrors.Append(Environment.NewLine);
                    validationErrors.Append(failure.ErrorMessage);
                }

                toast = validationDialog.Toast("Validation Errors:", validationErrors.ToString());
            }

            return validationResult.IsValid;
        }

        /// <summary>
        /// Disposes only the last toast and loading dialog that were kept in the fields.
        /// </summary>
        public void OnDestroy()
        {
            if (toast != null)
                toast.Dispose();

            if (dialog != null)
                dialog.Dispose();
        }
        #endregion

    }
}
