/*
 * The page is filled by assigning PortInformationModel, through CreateModel or EditModel. Its
 * setter copies the model into the page fields, the section entries, the photo list and the
 * location and supporting view models. Submitting copies everything back with PopulateModel and
 * validates with the "portInformation" rule set. It then asks for confirmation, saves (storing
 * photos, then inserting or updating), e-mails the note and marks its status Submitted. Cancelling
 * can save a draft instead, without validation. The isSaving flag keeps the two paths apart, and
 * OnDestroy disposes the last toast and loading dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FluentValidation;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using HNote.Core.Validators;
using HNote.Data;
using HNote.Data.Interfaces;
using HNote.Data.Models;
using HNote.Shared.Models;

namespace HNote.Shared
{
    /// <summary>
    /// Edits one port information H-Note: port name, country, position and observation here, the
    /// anchorages, berthing and supply sections on their own pages (which write into the same
    /// model), and the photos on the photos page.
    /// </summary>
    public class PortInformationViewModel : PageViewModel
    {
        private readonly IUserDialogs dialogs;
        private readonly IValidationDialog validationDialog;
        /// <summary>
        /// Holds only the most recent toast; each new toast replaces it, and OnDestroy disposes
        /// whatever is stored here.
        /// </summary>
        private IDisposable toast;
        /// <summary>
        /// The loading dialog of the current save or submit, hidden when that work ends and
        /// disposed in OnDestroy.
        /// </summary>
        private IProgressDialog dialog;
        private readonly ICheckStatusRepository checkStatusRepository;
        private readonly IPortInformationRepository portInformationRepository;
        private readonly IEmailClient emailClient;
        private readonly IPhotoStorage photoStorage;
        private readonly PortInformationHNoteValidator portInformationHNoteValidator = new PortInformationHNoteValidator();

        /// <summary>
        /// Chooses between Update and Insert in Save.
        /// </summary>
        private bool isEditMode;
        /// <summary>
        /// True while OnSubmit runs, so ShouldSaveBeforeCancel does not offer to save in the middle
        /// of a submit.
        /// </summary>
        private bool isSaving;

        private PortInformationHNoteModel portInformationModel;
        private string portName = string.Empty;
        private string country = string.Empty;
        /// <summary>
        /// Filled by the PortInformationModel setter and read back by PopulateModel; the location
        /// and observation inputs live in these two view models, not in this class.
        /// </summary>
        public ObjectLocationViewModel ObjectLocationViewModel;
        public SupportingViewModel SupportingViewModel;

        private RelayCommand cancelCommand;
        private RelayCommand submitCommand;

        /// <summary>
        /// Maps each displayed photo path, as returned by RetrievePhoto, to the stored photo's Id,
        /// so PopulateModel can tell photos already saved from ones added since.
        /// </summary>
        private Dictionary<string, int> existingPhotos = new Dictionary<string, int>();

        public PortInformationViewModel(INavigationService navigationService,
            IUserDialogs dialogs,
            IValidationDialog validationDialog,
            ICheckStatusRepository checkStatusRepository,
            IPortInformationRepository portInformationRepository,
            IEmailClient emailClient,
            IPhotoStorage photoStorage)
            : base(navigationService)
        {
            if (dialogs == null)
            {
                throw new ArgumentNullException(nameof(dialogs));
            }

            if (validationDialog == null)
            {
                throw new ArgumentNullException(nameof(validationDialog));
            }

            this.dialogs = dialogs;
            this.validationDialog = validationDialog;
            this.checkStatusRepository = checkStatusRepository;
            this.portInformationRepository = portInformationRepository;
            this.emailClient = emailClient;
            this.photoStorage = photoStorage;

            Title = "Port Information";
            ShowSettingsCog = true;
            ShowBackArrow = true;

            ObjectLocationViewModel = new ObjectLocationViewModel(this.dialogs);
            SupportingViewModel = new SupportingViewModel();
            // Created before Sections because the photos entry takes this same instance as its
            // Model, so both refer to one photo list.
            PhotoModel = new PhotoLocationModel();

            // Sections must exist before PortInformationModel is first assigned, because the
            // setter walks it to hand the model to each port section.
            Sections = new List<DetailsModelBase>
            {
                new PortInformationDetailsModel(navigationService, "Anchorages", ViewModelLocator.AnchoragesPageKey),
                new PortInformationDetailsModel(navigationService, "Berthing", ViewModelLocator.BerthingPageKey),
                new PortInformationDetailsModel(navigationService, "Supply", ViewModelLocator.SupplyPageKey),
                new PhotoDetailsModel(navigationService, "Photos", ViewModelLocator.PhotosPageKey) { Model = PhotoModel }
            };
        }

        /// <summary>
        /// The entries of the page's section list, in the order shown.
        /// </summary>
        public List<DetailsModelBase> Sections { get; private set; }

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

        public PortInformationHNoteModel PortInformationModel
        {
            get
            {
                return this.portInformationModel;
            }

            set
            {
                // The form is refilled only when a different model is assigned, so reassigning the
                // current model keeps unsaved edits.
                if (Set(ref this.portInformationModel, value))
                {
                    // The port name is kept in the model's Affects field; PopulateModel writes it
                    // back there.
                    PortName = PortInformationModel.Affects;
                    Country = PortInformationModel.Country;

                    // The section pages write straight into this model.
                    foreach (var section in Sections.OfType<PortInformationDetailsModel>())
                    {
                        section.PortInformationModel = PortInformationModel;
                    }

                    // Both the id map and the path list are reset, so no photos from a previously
                    // shown note remain.
                    this.existingPhotos = new Dictionary<string, int>();
                    PhotoModel.PhotoFileLocations.Clear();
                    foreach (PhotoModel photo in PortInformationModel.Photos)
                    {
                        // The path returned here is what the page shows and is also the key that
                        // links the photo back to its Id.
                        string photoItem = this.photoStorage.RetrievePhoto(photo.FileLocation);
                        this.PhotoModel.PhotoFileLocations.Add(photoItem);
                        this.existingPhotos.Add(photoItem, photo.Id);
                    }

                    // A new model has no directions, so the form shows N and W until the user
                    // picks otherwise.
                    this.ObjectLocationViewModel.SelectedLat = string.IsNullOrEmpty(PortInformationModel.LatDirection) ? "N" : PortInformationModel.LatDirection;
                    this.ObjectLocationViewModel.LatDegrees = PortInformationModel.LatDegrees;
                    this.ObjectLocationViewModel.LatMinutes = PortInformationModel.LatMinutes;
                    this.ObjectLocationViewModel.LatDecimal = PortInformationModel.LatDecimal;
                    this.ObjectLocationViewModel.SelectedLong = string.IsNullOrEmpty(PortInformationModel.LongDirection) ? "W" : PortInformationModel.LongDirection;
                    this.ObjectLocationViewModel.LongDegrees = PortInformationModel.LongDegrees;
                    this.ObjectLocationViewModel.LongMinutes = PortInformationModel.LongMinutes;
                    this.ObjectLocationViewModel.LongDecimal = PortInformationModel.LongDecimal;
                    this.SupportingViewModel.Observation = PortInformationModel.Observation;
                    this.SupportingViewModel.NamedSource = PortInformationModel.NamedSource;
                }
            }
        }

        public PhotoLocationModel PhotoModel
        {
            get;
            set;
        }

        public string PortName
        {
            get
            {
                return this.portName;
            }

            set
            {
                Set(ref this.portName, value);
            }
        }

        public string Country
        {
            get
            {
                return this.country;
            }

            set
            {
                Set(ref this.country, value);
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                // The command can always run; there is no condition that disables cancel or
                // submit.
                return this.cancelCommand ?? (this.cancelCommand = new RelayCommand(this.OnCancel, () => true));
            }
        }

        public RelayCommand SubmitCommand
        {
            get
            {
                return this.submitCommand ?? (this.submitCommand = new RelayCommand(this.OnSubmit, () => true));
            }
        }

        /// <summary>
        /// The new model has an empty Id, and IsEditMode false makes Save insert it under a fresh
        /// id.
        /// </summary>
        public void CreateModel()
        {
            PortInformationModel = new PortInformationHNoteModel();
            IsEditMode = false;
        }

        /// <summary>
        /// As an async void method it cannot be awaited. The form fills only once the repository
        /// returns, and edit mode turns on after that.
        /// </summary>
        public async void EditModel(Guid id)
        {
            PortInformationModel = await this.portInformationRepository.Get(id);
            IsEditMode = true;
        }

        /// <summary>
        /// Answers false without asking while a submit is in progress; otherwise it returns the
        /// user's Yes/No choice.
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
        /// Saves a draft with no validation step. The 500 ms delay keeps the loading dialog on
        /// screen briefly, and the finally block hides it even when Save throws. The exception
        /// still reaches the caller.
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
        /// Copies this page's fields into the model; the sections have written theirs already.
        /// </summary>
        private void PopulateModel()
        {
            PortInformationModel.Affects = PortName;
            PortInformationModel.Country = Country;

            // Photos are rebuilt from the current list. Paths found in existingPhotos keep their
            // old Id and the note's HNoteId, other paths become new photos with only a location,
            // and photos removed from the list drop out of the model.
            PortInformationModel.Photos.Clear();
            foreach (string photo in this.PhotoModel.PhotoFileLocations)
            {
                if (this.existingPhotos.ContainsKey(photo))
                {
                    PortInformationModel.Photos.Add(new PhotoModel { Id = this.existingPhotos[photo], HNoteId = PortInformationModel.HNoteId, FileLocation = photo });
                }
                else
                {
                    PortInformationModel.Photos.Add(new PhotoModel { FileLocation = photo });
                }
            }

            PortInformationModel.LatDirection = this.ObjectLocationViewModel.SelectedLat;
            PortInformationModel.LatDegrees = this.ObjectLocationViewModel.LatDegrees;
            PortInformationModel.LatMinutes = this.ObjectLocationViewModel.LatMinutes;
            PortInformationModel.LatDecimal = this.ObjectLocationViewModel.LatDecimal;
            PortInformationModel.LongDirection = this.ObjectLocationViewModel.SelectedLong;
            PortInformationModel.LongDegrees = this.ObjectLocationViewModel.LongDegrees;
            PortInformationModel.LongMinutes = this.ObjectLocationViewModel.LongMinutes;
            PortInformationModel.LongDecimal = this.ObjectLocationViewModel.LongDecimal;
            PortInformationModel.Observation = this.SupportingViewModel.Observation;
            PortInformationModel.NamedSource = this.SupportingViewModel.NamedSource;
        }

        private async Task Save()
        {
            // An existing note keeps its Id. A new note, whose Id is Guid.Empty, gets a fresh Guid
            // here so its photos can be stored under it before the insert assigns it to Id.
            var hNoteId = this.PortInformationModel.Id != Guid.Empty ? this.PortInformationModel.Id : Guid.NewGuid();
            foreach (PhotoModel photo in PortInformationModel.Photos)
            {
                // StorePhoto's result replaces the location, so the model saves the stored path
                // rather than the displayed one.
                photo.FileLocation = await this.photoStorage.StorePhoto(photo, hNoteId);
            }

            if (this.IsEditMode)
            {
                await this.portInformationRepository.Update(PortInformationModel);
            }
            else
            {
                PortInformationModel.Id = hNoteId;
                await this.portInformationRepository.Insert(PortInformationModel);
            }

            // Reached only when the store and the insert or update all completed; an exception
            // above skips it.
            this.SelectedPhotosCleanUp();
        }

        private void OnCancel()
        {
            NavigationService.GoBack();
        }

        /// <summary>
        /// The note is saved before e-mailing, so it stays as a draft when no mail app can send.
        /// </summary>
        private async void OnSubmit()
        {
            // Set first so a cancel prompt during the confirm or save steps is suppressed; every
            // path through the method clears it at the end.
            this.isSaving = true;
            PopulateModel();
            // On failure Validate has already shown the errors, and nothing is saved.
            if (Validate(PortInformationModel))
            {
                // Answering No leaves the note unsaved and the page open.
                bool submitConfirmed = await this.dialogs.ConfirmAsync("Do you want to submit the H-Note now?", null, "Yes", "No");
                if (submitConfirmed)
                {
                    this.dialog = dialogs.Loading("Submitting H-Note");
                    this.dialog.Show();
                    try
                    {
                        await this.Save();
                        bool emailSent = await emailClient.SendEmailPortInformationHnote(PortInformationModel);
                        // Only a sent e-mail marks the status Submitted, and that status is looked
                        // up by HNoteId, not Id. In both outcomes the page closes afterwards.
                        if (emailSent)
                        {
                            HNoteStatusModel model = await this.checkStatusRepository.Get(PortInformationModel.HNoteId);
                            model.HNoteStatus = Status.Submitted;
                            await this.checkStatusRepository.UpdateHNoteStatusAsync(model);
                        }
                        else
                        {
                            this.toast = this.dialogs.Toast(new ToastConfig("No email service available") { Duration = TimeSpan.FromSeconds(4) });
                        }

                        this.dialog.Hide();
                        NavigationService.GoBack();
                    }
                    catch (Exception ex)
                    {
                        // A failed save or send keeps the page open with what was entered.
                        this.dialog.Hide();
                        // The exception message is appended on a new line under the fixed heading.
                        this.toast = this.dialogs.Toast(new ToastConfig("Failed to submit H-Note" + Environment.NewLine + ex.Message) { Duration = TimeSpan.FromSeconds(4) });
                    }
                }
            }

            this.isSaving = false;
        }

        /// <summary>
        /// Each failure message is prefixed with a newline, so two failures "A" and "B" give
        /// "\nA\nB" under the "Validation Errors:" title.
        /// </summary>
        private bool Validate(PortInformationHNoteModel portInformationHNoteModel)
        {
            // Runs only the "portInformation" rule set of the validator.
            var validationResult = this.portInformationHNoteValidator.Validate(portInformationHNoteModel, ruleSet: "portInformation");
            if (!validationResult.IsValid)
            {
                StringBuilder stringBuilder = new StringBuilder();
                foreach (var failure in validationResult.Errors)
                {
                    stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append(failure.ErrorMessage);
                }

                // Stored so OnDestroy can dismiss the message if the page closes while it is
                // showing.
                this.toast = this.validationDialog.Toast("Validation Errors:", stringBuilder.ToString());
            }

            return validationResult.IsValid;
        }

        /// <summary>
        /// Either field is null when no toast or loading dialog was ever shown, hence the checks.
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
