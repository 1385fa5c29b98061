/*
 * Backs the publication H-Note page: it loads a note into bindable fields and three child view
 * models, copies them back, validates, stores photos and the note, then emails it and marks it
 * submitted. Assigning PublicationModel, through CreateModel or EditModel, fans its values out,
 * and PopulateModel gathers them back into the same model before any save. IsEditMode, set by
 * those two methods, decides between Update and Insert in Save. The isSaving flag spans OnSubmit
 * so ShouldSaveBeforeCancel does not prompt mid-submit, and toast and dialog are kept so OnDestroy
 * can dispose them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FluentValidation;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using HNote.Core.Validators;
using HNote.Data;
using HNote.Data.Interfaces;
using HNote.Data.Models;
using HNote.Shared.Models;

namespace HNote.Shared
{
    public class PublicationViewModel : PageViewModel, IOpenPhoto
    {
        private readonly IUserDialogs dialogs;
        private readonly IValidationDialog validationDialog;
        /// <summary>
        /// Last toast shown, whether from a submit result or from validation; kept so OnDestroy can
        /// dispose it.
        /// </summary>
        private System.IDisposable toast;
        /// <summary>
        /// Loading dialog of the current save or submit; replaced on each one and disposed in
        /// OnDestroy.
        /// </summary>
        private IProgressDialog dialog;
        private readonly ICheckStatusRepository checkStatusRepository;
        private readonly IPublicationRepository publicationRepository;
        private readonly IEmailClient emailClient;
        private readonly IPhotoStorage photoStorage;
        private readonly PublicationHNoteValidator publicationHNoteValidator = new PublicationHNoteValidator();

        private bool isEditMode;
        /// <summary>
        /// True for the whole of OnSubmit, including while its confirm dialog waits, so
        /// ShouldSaveBeforeCancel returns false then.
        /// </summary>
        private bool isSaving;

        private PublicationHNoteModel publicationModel;
        private string publicationAffected = string.Empty;
        public NmViewModel NmViewModel;
        public ObjectLocationViewModel ObjectLocationViewModel;
        public SupportingViewModel SupportingViewModel;

        private RelayCommand cancelCommand;
        private RelayCommand submitCommand;
        private RelayCommand openPhotoCommand;
        private string pageNumber = string.Empty;
        /// <summary>
        /// Maps each photo value returned by RetrievePhoto to the stored photo's Id, so
        /// PopulateModel can tell photos already saved from ones added since.
        /// </summary>
        private Dictionary<string, int> existingPhotos = new Dictionary<string, int>();  

        public PublicationViewModel(INavigationService navigationService,
            IUserDialogs dialogs,
            IValidationDialog validationDialog,
            ICheckStatusRepository checkStatusRepository,
            IPublicationRepository publicationRepository,
            IEmailClient emailClient,
            IPhotoStorage photoStorage)
            : base(navigationService)
        {
            if (dialogs == null)
            {
                throw new System.ArgumentNullException(nameof(dialogs));
            }

            if (validationDialog == null)
            {
                throw new System.ArgumentNullException(nameof(validationDialog));
            }

            this.dialogs = dialogs;
            this.validationDialog = validationDialog;
            this.checkStatusRepository = checkStatusRepository;
            this.publicationRepository = publicationRepository;
            this.emailClient = emailClient;
            this.photoStorage = photoStorage;

            Title = "Publication";
            ShowSettingsCog = true;
            ShowBackArrow = true;

            // The child view models are created once and reused; assigning PublicationModel
            // overwrites their values rather than replacing them.
            NmViewModel = new NmViewModel();
            ObjectLocationViewModel = new ObjectLocationViewModel(this.dialogs);
            SupportingViewModel = new SupportingViewModel();
            PhotoModel = new PhotoLocationModel();
        }

        public bool IsEditMode
        {
            get
            {
                return this.isEditMode;
            }

            set
            {
                Set(ref this.isEditMode, value);
            }
        }

        public PublicationHNoteModel PublicationModel
        {
            get
            {
                return this.publicationModel;
            }

            set
            {
                // The fan-out below runs only when Set reports that the value changed, so
                // reassigning an equal model leaves the fields and any unsaved edits as they are.
                if (Set(ref this.publicationModel, value))
                {
                    PublicationAffected = PublicationModel.Affects;
                    PageNumber = PublicationModel.PageNumber;

                    // The photo list and map are rebuilt from scratch; RetrievePhoto values must
                    // be distinct, because Dictionary.Add throws on a duplicate key.
                    this.existingPhotos = new Dictionary<string, int>();
                    PhotoModel.PhotoFileLocations.Clear();
                    foreach (PhotoModel photo in PublicationModel.Photos)
                    {
                        string photoItem = this.photoStorage.RetrievePhoto(photo.FileLocation);
                        this.PhotoModel.PhotoFileLocations.Add(photoItem);
                        this.existingPhotos.Add(photoItem, photo.Id);
                    }

                    this.NmViewModel.NmWeek = PublicationModel.NmWeek;
                    this.NmViewModel.NmYear = PublicationModel.NmYear;
                    // An empty or null direction falls back to N for latitude and W for longitude,
                    // so a new model starts with those selections.
                    this.ObjectLocationViewModel.SelectedLat = string.IsNullOrEmpty(PublicationModel.LatDirection) ? "N" : PublicationModel.LatDirection;
                    this.ObjectLocationViewModel.LatDegrees = PublicationModel.LatDegrees;
                    this.ObjectLocationViewModel.LatMinutes = PublicationModel.LatMinutes;
                    this.ObjectLocationViewModel.LatDecimal = PublicationModel.LatDecimal;
                    this.ObjectLocationViewModel.SelectedLong = string.IsNullOrEmpty(PublicationModel.LongDirection) ? "W" : PublicationModel.LongDirection;
                    this.ObjectLocationViewModel.LongDegrees = PublicationModel.LongDegrees;
                    this.ObjectLocationViewModel.LongMinutes = PublicationModel.LongMinutes;
                    this.ObjectLocationViewModel.LongDecimal = PublicationModel.LongDecimal;
                    this.SupportingViewModel.Observation = PublicationModel.Observation;
                    this.SupportingViewModel.NamedSource = PublicationModel.NamedSource;
                }
            }
        }

        public PhotoLocationModel PhotoModel
        {
            get;
            set;
        }

        public string PublicationAffected
        {
            get
            {
                return this.publicationAffected;
            }

            set
            {
                Set(ref this.publicationAffected, value);
            }
        }

        public string PageNumber
        {
            get
            {
                return this.pageNumber;
            }

            set
            {
                Set(ref this.pageNumber, value);
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                // Commands are built on first read and then reused; their can-execute check is
                // always true, so the buttons are never disabled by the command.
                return this.cancelCommand
                ?? (this.cancelCommand = new RelayCommand(
                                                this.OnCancel,
                                                () => true));
            }
        }

        public RelayCommand SubmitCommand
        {
            get
            {
                return this.submitCommand
                ?? (this.submitCommand = new RelayCommand(
                                                this.OnSubmit,
                                                () => true));
            }
        }

        public RelayCommand OpenPhotoCommand
        {
            get
            {
                return this.openPhotoCommand
                    ?? (this.openPhotoCommand = new RelayCommand(
                                                    this.OnOpenPhotos,
                                                    () => true));
            }
        }

        /// <summary>
        /// Starts a new note: IsEditMode false makes Save assign a fresh Id and Insert.
        /// </summary>
        public void CreateModel()
        {
            PublicationModel = new PublicationHNoteModel();
            IsEditMode = false;
        }

        /// <summary>
        /// Being async void, callers cannot await it; the page fields fill only when Get completes,
        /// and IsEditMode turns true after the model is assigned.
        /// </summary>
        public async void EditModel(System.Guid id)
        {
            PublicationModel = await publicationRepository.Get(id);
            IsEditMode = true;
        }

        /// <summary>
        /// Asks the user whether to save before leaving, unless a submit is running, in which case
        /// it answers false without a dialog.
        /// </summary>
        public async Task<bool> ShouldSaveBeforeCancel()
        {
            if (!this.isSaving)
            {
                return await this.dialogs.ConfirmAsync("Would you like to save the H-Note?", null, "Yes", "No");
            }

            return false;
        }

        /// <summary>
        /// Saves without validating, behind a loading dialog; the finally hides the dialog even
        /// when Save throws, and the exception still reaches the caller. The dialog stays up a
        /// further 500 ms after Save completes.
        /// </summary>
        public async Task SaveOnCancel(bool showToast)
        {
            this.PopulateModel();
            this.dialog = this.dialogs.Loading("Saving H-Note");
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
        /// Copies the bindable fields back into PublicationModel, the reverse of the
        /// PublicationModel setter. Photos are rebuilt from PhotoModel: a value found in
        /// existingPhotos keeps its Id and the note's HNoteId, any other gets only its
        /// FileLocation. For example, with existingPhotos {a: 7} and locations [a, b], Photos
        /// becomes [{Id 7, FileLocation a}, {FileLocation b}].
        /// </summary>
        private void PopulateModel()
        {
            PublicationModel.Affects = PublicationAffected;
            PublicationModel.PageNumber = PageNumber;

            PublicationModel.NmWeek = this.NmViewModel.NmWeek;
            PublicationModel.NmYear = this.NmViewModel.NmYear;
            PublicationModel.Photos.Clear();
            foreach (string photo in this.PhotoModel.PhotoFileLocations)
            {
                if (this.existingPhotos.ContainsKey(photo))
                {
                    PublicationModel.Photos.Add(new PhotoModel { Id = this.existingPhotos[photo], HNoteId = PublicationModel.HNoteId, FileLocation = photo });
                }
                else
                {
                    PublicationModel.Photos.Add(new PhotoModel { FileLocation = photo });
                }
            }

            PublicationModel.LatDirection = this.ObjectLocationViewModel.SelectedLat;
            PublicationModel.LatDegrees = this.ObjectLocationViewModel.LatDegrees;
            PublicationModel.LatMinutes = this.ObjectLocationViewModel.LatMinutes;
            PublicationModel.LatDecimal = this.ObjectLocationViewModel.LatDecimal;
            PublicationModel.LongDirection = this.ObjectLocationViewModel.SelectedLong;
            PublicationModel.LongDegrees = this.ObjectLocationViewModel.LongDegrees;
            PublicationModel.LongMinutes = this.ObjectLocationViewModel.LongMinutes;
            PublicationModel.LongDecimal = this.ObjectLocationViewModel.LongDecimal;
            PublicationModel.Observation = this.SupportingViewModel.Observation;
            PublicationModel.NamedSource = this.SupportingViewModel.NamedSource;
        }

        private async Task Delete(PublicationHNoteModel model)
        {
            await this.publicationRepository.Delete(model);
        }

        private async Task Save()
        {
            // Uses the model's Id, or a new Guid when the Id is Guid.Empty; photos are stored
            // under this id before the note is written, so a new note gets its id here first.
            var hNoteId = this.PublicationModel.Id != System.Guid.Empty ? this.PublicationModel.Id : System.Guid.NewGuid();
            foreach (PhotoModel photo in PublicationModel.Photos)
            {
                // Each FileLocation is replaced with the value StorePhoto returns, and that value
                // is what the note is then saved with.
                photo.FileLocation = await this.photoStorage.StorePhoto(photo, hNoteId);
            }

            // Edit mode updates the existing note; otherwise the new id is written onto the model
            // and it is inserted.
            if (this.IsEditMode)
            {
                await this.publicationRepository.Update(PublicationModel);
            }
            else
            {
                PublicationModel.Id = hNoteId;
                await this.publicationRepository.Insert(PublicationModel);
            }

            // Reached only when every photo store and the note write succeed; an exception skips
            // it.
            this.SelectedPhotosCleanUp();
        }

        private void OnCancel()
        {
            NavigationService.GoBack();
        }

        /// <summary>
        /// As an async void command handler, it fills the model, validates, asks for confirmation,
        /// then saves and emails under a loading dialog. The note is saved before the email, so it
        /// stays stored even when sending fails or no email service is available; only a sent email
        /// sets its status to Submitted. A failed validation or a No answer leaves the page open
        /// without saving.
        /// </summary>
        private async void OnSubmit()
        {
            this.isSaving = true;
            PopulateModel();
            if (Validate(PublicationModel))
            {
                bool submitConfirmed = await this.dialogs.ConfirmAsync("Do you want to submit the H-Note now?", null, "Yes", "No");
                if (submitConfirmed)
                {
                    this.dialog = dialogs.Loading("Submitting H-Note");
                    this.dialog.Show();
                    try
                    {
                        await this.Save();
                        bool emailSent = await emailClient.SendEmailPublicationHnote(PublicationModel);
                        if (emailSent)
                        {
                            // The status record is fetched by the model's HNoteId and written back
                            // with Status.Submitted.
                            HNoteStatusModel model = await this.checkStatusRepository.Get(PublicationModel.HNoteId);
                            model.HNoteStatus = Status.Submitted;
                            await this.checkStatusRepository.UpdateHNoteStatusAsync(model);
                        }
                        else
                        {
                            this.toast =
                                this.dialogs.Toast(
                                    new ToastConfig("No email service available") { Duration = System.TimeSpan.FromSeconds(4) });
                        }

                        // The page is left after a completed save whether or not the email went
                        // out.
                        this.dialog.Hide();
                        NavigationService.GoBack();
                    }
                    catch (System.Exception ex)
                    {
                        // A failed save or send keeps the page open with what was entered.
                        this.dialog.Hide();
                        this.toast = this.dialogs.Toast(new ToastConfig("Failed to submit H-Note" + System.Environment.NewLine + ex.Message) { Duration = System.TimeSpan.FromSeconds(4) });
                    }
                }
            }

            // Reset on every path, since the catch above absorbs save and send failures.
            this.isSaving = false;
        }

        /// <summary>
        /// Passes PhotoModel as the navigation parameter; PopulateModel later reads
        /// PhotoFileLocations from this same property.
        /// </summary>
        private void OnOpenPhotos()
        {
            NavigationService.NavigateTo("PhotosPage", PhotoModel);
        }

        /// <summary>
        /// Runs only the publication rule set. On failure each message is placed after a newline
        /// and all are shown in one validation toast; for failures A and B the body is a newline,
        /// A, a newline, B.
        /// </summary>
        private bool Validate(PublicationHNoteModel publicationHNoteModel)
        {
            FluentValidation.Results.ValidationResult validationResult = this.publicationHNoteValidator.Validate(publicationHNoteModel, ruleSet: "publication");
            if (!validationResult.IsValid)
            {
                StringBuilder stringBuilder = new StringBuilder();
                foreach (FluentValidation.Results.ValidationFailure failure in validationResult.Errors)
                {
                    stringBuilder.Append(System.Environment.NewLine);
                    stringBuilder.Append(failure.ErrorMessage);
                }

                this.toast = this.validationDialog.Toast("Validation Errors:", stringBuilder.ToString());
            }

            return validationResult.IsValid;
        }

        /// <summary>
        /// Disposes whichever of the last toast and loading dialog exist; either may be null if
        /// none was shown.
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
    }
}
