/*
 * Backs a marine-life sighting form by copying a stored sighting model into bindable properties
 * and into child location and supporting view models, then copying them back before saving. A
 * model is loaded through CreateModel or EditModel, and assigning it to MarineInformationModel
 * spreads its values out and records which photos already existed. Cancel can save without
 * validation through ShouldSaveBeforeCancel and SaveOnCancel. Submit validates, asks for
 * confirmation, saves, emails the note and marks its status submitted. Both save paths run
 * PopulateModel before Save, so a model must be assigned first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FluentValidation;
using FluentValidation.Results;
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
	public class MarineInformationViewModel : PageViewModel, IOpenPhoto
	{
		private readonly IUserDialogs dialogs;
		private readonly IValidationDialog validationDialog;
		/// <summary>
		/// Holds the latest toast so OnDestroy can dispose it, and each new toast replaces the
		/// reference to the previous one.
		/// </summary>
		private IDisposable toast;
		/// <summary>
		/// The loading dialog is shared by SaveOnCancel and OnSubmit, and each of them replaces it
		/// before showing it.
		/// </summary>
		private IProgressDialog dialog;
		private readonly ICheckStatusRepository checkStatusRepository;
		private readonly IMarineInformationRepository marineInformationRepository;
		private readonly IEmailClient emailClient;
		private readonly IPhotoStorage photoStorage;

		private readonly MarineInformationHNoteValidator marineInformationValidator = new MarineInformationHNoteValidator();

		private bool isEditMode;
		/// <summary>
		/// Stays true while OnSubmit runs, so ShouldSaveBeforeCancel returns false without
		/// prompting.
		/// </summary>
		private bool isSaving;
		private MarineInformationHNoteModel marineInformationModel;
		private string reporting = string.Empty;
		private string species = string.Empty;
		private string confidenceIndicator = string.Empty;
		private string numberObserved = string.Empty;
		private string length = string.Empty;
		private string behaviour = string.Empty;
		private DateTime sightingTimestamp = DateTime.MinValue;
		private TimeSpan utcOffset;
		/// <summary>
		/// Starts true with acousticMonitoring false, matching the VisualMonitoring setter, which
		/// sets AcousticMonitoring to the opposite value.
		/// </summary>
		private bool visualMonitoring = true;
		private bool acousticMonitoring;
		private string meteorological = string.Empty;
		private string rangeFromVessel = string.Empty;
		private string bearingFromVessel = string.Empty;
		private List<string> reportingOptions;
		private List<string> confidenceOptions;
		private List<string> rangeOptions;

		public ObjectLocationViewModel ObjectLocationViewModel;

		public SupportingViewModel SupportingViewModel;

		/// <summary>
		/// Maps each location returned by RetrievePhoto for a loaded photo to that photo's stored
		/// Id, so PopulateModel can tell kept photos from new ones. Dictionary.Add throws if two
		/// loaded photos resolve to the same location.
		/// </summary>
		private Dictionary<string, int> existingPhotos = new Dictionary<string, int>();

		public bool IsEditMode
		{
			get { return isEditMode; }
			set { Set(ref isEditMode, value); }
		}

		public MarineInformationHNoteModel MarineInformationModel
		{
			get { return marineInformationModel; }
			set
			{
				// Set returns true only when the reference changes, so assigning the same model
				// again does not reload fields or photos.
				if(Set(ref marineInformationModel, value))
				{
					Reporting = MarineInformationModel.Reporting;
					Species = MarineInformationModel.Affects;
					ConfidenceIndicator = MarineInformationModel.ConfidenceIndicator;
					NumberObserved = MarineInformationModel.NumberObserved;
					Length = MarineInformationModel.Length;
					Behaviour = MarineInformationModel.Behaviour;
					SightingTimestamp = MarineInformationModel.SightingTimestamp;
					UtcOffset = MarineInformationModel.UtcOffset;
					VisualMonitoring = MarineInformationModel.VisualMonitoring;
					Meteorological = MarineInformationModel.Meteorological;
					RangeFromVessel = MarineInformationModel.RangeFromVessel;
					BearingFromVessel = MarineInformationModel.BearingFromVessel;

					// Photo state is rebuilt from scratch: the map is replaced and the shared
					// PhotoModel list is emptied before this model's photos are loaded.
					existingPhotos = new Dictionary<string, int>();
					PhotoModel.PhotoFileLocations.Clear();
					foreach(var photoModel in MarineInformationModel.Photos)
					{
						var retrievedPhoto = photoStorage.RetrievePhoto(photoModel.FileLocation);

						PhotoModel.PhotoFileLocations.Add(retrievedPhoto);
						existingPhotos.Add(retrievedPhoto, photoModel.Id);
					}


					// An empty stored direction falls back to N for latitude and to W for
					// longitude.
					ObjectLocationViewModel.SelectedLat = string.IsNullOrEmpty(MarineInformationModel.LatDirection)
						? "N"
						: MarineInformationModel.LatDirection;
					ObjectLocationViewModel.LatDegrees = MarineInformationModel.LatDegrees;
					ObjectLocationViewModel.LatMinutes = MarineInformationModel.LatMinutes;
					ObjectLocationViewModel.LatDecimal = MarineInformationModel.LatDecimal;
					ObjectLocationViewModel.SelectedLong = string.IsNullOrEmpty(MarineInformationModel.LongDirection)
						? "W"
						: MarineInformationModel.LongDirection;
					ObjectLocationViewModel.LongDegrees = MarineInformationModel.LongDegrees;
					ObjectLocationViewModel.LongMinutes = MarineInformationModel.LongMinutes;
					ObjectLocationViewModel.LongDecimal = MarineInformationModel.LongDecimal;

					SupportingViewModel.Observation = MarineInformationModel.Observation;
					SupportingViewModel.NamedSource = MarineInformationModel.NamedSource;
				}
			}
		}

		/// <summary>
		/// Passed to the photos page by OnOpenPhotos, and its PhotoFileLocations list is what
		/// PopulateModel turns back into Photos.
		/// </summary>
		public PhotoLocationModel PhotoModel { get; set; }

		public List<string> ReportingOptions
		{
			get { return reportingOptions; }
			set { Set(ref reportingOptions, value); }
		}

		public List<string> ConfidenceOptions
		{
			get { return confidenceOptions; }
			set { Set(ref confidenceOptions, value); }
		}

		public List<string> RangeOptions
		{
			get { return rangeOptions; }
			set { Set(ref rangeOptions, value); }
		}

		public string Reporting
		{
			get { return reporting; }
			set { Set(ref reporting, value);  }
		}

		public string Species
		{
			get { return species; }
			set { Set(ref species, value); }
		}

		public string ConfidenceIndicator
		{
			get { return confidenceIndicator; }
			set { Set(ref confidenceIndicator, value); }
		}

		public string NumberObserved
		{
			get { return numberObserved; }
			set { Set(ref numberObserved, value); }
		}

		public string Length
		{
			get { return length; }
			set { Set(ref length, value); }
		}

		public string Behaviour
		{
			get { return behaviour; }
			set { Set(ref behaviour, value); }
		}

		public DateTime SightingTimestamp
		{
			get { return sightingTimestamp; }
			set { Set(ref sightingTimestamp, value); }
		}

		public TimeSpan UtcOffset
		{
			get { return utcOffset; }
			set { Set(ref utcOffset, value); }
		}

		public bool VisualMonitoring
		{
			get { return visualMonitoring; }
			set
			{
				Set(ref visualMonitoring, value);
				// Every assignment, even one that leaves the value unchanged, forces
				// AcousticMonitoring to the opposite value. Only VisualMonitoring is copied to and
				// from the model.
				AcousticMonitoring = !visualMonitoring;
			}
		}

		public bool AcousticMonitoring
		{
			get { return acousticMonitoring; }
			set { Set(ref acousticMonitoring, value); }
		}

		public string Meteorological
		{
			get { return meteorological; }
			set { Set(ref meteorological, value);  }
		}

		public string RangeFromVessel
		{
			get { return rangeFromVessel; }
			set { Set(ref rangeFromVessel, value); }
		}

		public string BearingFromVessel
		{
			get { return bearingFromVessel; }
			set { Set(ref bearingFromVessel, value); }
		}


		public MarineInformationViewModel(INavigationService navigationService, IUserDialogs dialogs, IValidationDialog validationDialog, ICheckStatusRepository checkStatusRepository, IMarineInformationRepository marineInformationRepository, IEmailClient emailClient, IPhotoStorage photoStorage) 
			: base(navigationService)
		{
			// Only dialogs and validationDialog are null-checked, while the repositories, email
			// client and photo storage are stored as given.
			if(dialogs == null)
			{
				throw new ArgumentNullException(nameof(dialogs));
			}

			if(validationDialog == null)
			{
				throw new ArgumentNullException(nameof(validationDialog));
			}

			this.dialogs = dialogs;
			this.validationDialog = validationDialog;
			this.checkStatusRepository = checkStatusRepository;
			this.marineInformationRepository = marineInformationRepository;
			this.emailClient = emailClient;
			this.photoStorage = photoStorage;


			Title = "Marine Life";
			ShowSettingsCog = true;
			ShowBackArrow = true;

			// Each option list puts "Select" first.
			ReportingOptions = new List<string>
			{
				"Select",
				"Whales & Dolphins",
				"Fish including Sharks",
				"Sea Snakes",
				"Seals & Sea Lions",
				"Turtles",
				"Other"
			};

			ConfidenceOptions = new List<string>
			{
				"Select",
				"Certain",
				"Possible",
				"Unsure"
			};

			RangeOptions = new List<string>
			{
				"Select",
				"0m - 100m",
				"100m - 200m",
				"200m - 500m",
				"500m - 1000m",
				">1000m"
			};

			// The child view models are created here, so they exist before any model assignment
			// writes into them.
			ObjectLocationViewModel = new ObjectLocationViewModel(this.dialogs);
			SupportingViewModel = new SupportingViewModel();

			PhotoModel = new PhotoLocationModel();
		}

		private RelayCommand cancelCommand;
		public RelayCommand CancelCommand
		{
			get { return cancelCommand ?? (cancelCommand = new RelayCommand(OnCancel, () => true)); }
		}

		private RelayCommand submitCommand;
		public RelayCommand SubmitCommand
		{
			get { return submitCommand ?? (submitCommand = new RelayCommand(OnSubmit, () => true)); }
		}

		private RelayCommand openPhotoCommand;
		public RelayCommand OpenPhotoCommand
		{
			get { return openPhotoCommand ?? (openPhotoCommand = new RelayCommand(OnOpenPhotos, () => true)); }
		}

		/// <summary>
		/// Assigning a fresh model triggers the setter's copy into the properties, and IsEditMode
		/// false makes Save insert rather than update.
		/// </summary>
		public void CreateModel()
		{
			MarineInformationModel = new MarineInformationHNoteModel();
			IsEditMode = false;
		}

		/// <summary>
		/// Because this is async void, callers cannot await it. IsEditMode turns true only after
		/// the repository returns the model and the setter has copied it.
		/// </summary>
		public async void EditModel(Guid id)
		{
			MarineInformationModel = await marineInformationRepository.Get(id);
			IsEditMode = true;
		}

		public async Task<bool> ShouldSaveBeforeCancel()
		{
			// During a submit no prompt is shown and false is returned, so the cancel path does
			// not save a second time.
			if(isSaving == false)
			{
				var result = await dialogs.ConfirmAsync("Would you like to save the H-Note?", null, "Yes", "No");
				return result;
			}

			return false;
		}

		public async Task SaveOnCancel(bool showToast)
		{
			// Unlike OnSubmit, this path saves without validation or confirmation.
			PopulateModel();
			dialog = dialogs.Loading("Saving H-Note");
			dialog.Show();

			try
			{
				await Save();

				// Keeps the loading dialog visible for half a second after the save finishes.
				await Task.Delay(500);
			}
			finally
			{
				// The dialog is hidden even when Save throws, and the exception still reaches the
				// caller.
				dialog.Hide();
			}
		}

		private void PopulateModel()
		{
			MarineInformationModel.Reporting = Reporting;
			MarineInformationModel.Affects = Species;
			MarineInformationModel.ConfidenceIndicator = ConfidenceIndicator;
			MarineInformationModel.NumberObserved = NumberObserved;
			MarineInformationModel.Length = Length;
			MarineInformationModel.Behaviour = Behaviour;
			MarineInformationModel.SightingTimestamp = SightingTimestamp;
			MarineInformationModel.UtcOffset = UtcOffset;
			MarineInformationModel.VisualMonitoring = VisualMonitoring;
			MarineInformationModel.Meteorological = Meteorological;
			MarineInformationModel.RangeFromVessel = RangeFromVessel;
			MarineInformationModel.BearingFromVessel = BearingFromVessel;

			// Photos are rebuilt from the page's location list. For example, if a note is loaded
			// with photos Id 3 and Id 7 and the user removes the second and adds one, the result
			// is an entry with Id 3 and the note's HNoteId plus an entry carrying only its
			// location.
			MarineInformationModel.Photos.Clear();
			foreach(var photoLocation in PhotoModel.PhotoFileLocations)
			{
				if(existingPhotos.ContainsKey(photoLocation))
				{
					MarineInformationModel.Photos.Add(new PhotoModel
					{
						Id = existingPhotos[photoLocation],
						HNoteId = MarineInformationModel.HNoteId,
						FileLocation = photoLocation
					});
				}
				else
				{
					MarineInformationModel.Photos.Add(new PhotoModel
					{
						FileLocation = photoLocation
					});
				}
			}

			MarineInformationModel.LatDirection = ObjectLocationViewModel.SelectedLat;
			MarineInformationModel.LatDegrees = ObjectLocationViewModel.LatDegrees;
			MarineInformationModel.LatMinutes = ObjectLocationViewModel.LatMinutes;
			MarineInformationModel.LatDecimal = ObjectLocationViewModel.LatDecimal;
			MarineInformationModel.LongDirection = ObjectLocationViewModel.SelectedLong;
			MarineInformationModel.LongDegrees = ObjectLocationViewModel.LongDegrees;
			MarineInformationModel.LongMinutes = ObjectLocationViewModel.LongMinutes;
			MarineInformationModel.LongDecimal = ObjectLocationViewModel.LongDecimal;

			MarineInformationModel.Observation = SupportingViewModel.Observation;
			MarineInformationModel.NamedSource = SupportingViewModel.NamedSource;
		}

		private async Task Delete(MarineInformationHNoteModel model)
		{
			await marineInformationRepository.Delete(model);
		}

		private async Task Save()
		{
			// An existing Id is reused, and a new Guid is made only for an unsaved model. Photos
			// are stored under this Guid before the record is written, so the saved model holds
			// the locations StorePhoto returns.
			var guid = MarineInformationModel.Id != Guid.Empty  ? MarineInformationModel.Id : Guid.NewGuid();

			foreach(var photo in MarineInformationModel.Photos)
			{
				photo.FileLocation = await photoStorage.StorePhoto(photo, guid);
			}

			if(IsEditMode)
			{
				await marineInformationRepository.Update(MarineInformationModel);
			}
			else
			{
				// Only inserts assign the Id, and updates keep the Id the model already has.
				MarineInformationModel.Id = guid;
				await marineInformationRepository.Insert(MarineInformationModel);
			}

			SelectedPhotosCleanUp();
		}

		private void OnCancel()
		{
			NavigationService.GoBack();
		}

		private async void OnSubmit()
		{
			// Set before anything else, so a cancel prompt during the submit is skipped.
			isSaving = true;
			PopulateModel();
			if(Validate(MarineInformationModel))
			{
				var result = await dialogs.ConfirmAsync("Do you want to submit the H-Note now?", null, "Yes", "No");
				if(result)
				{
					dialog = dialogs.Loading("Submitting H-Note");
					dialog.Show();
					try
					{
						await Save();

						var success = await emailClient.SendEmailMarineInformationHnote(MarineInformationModel);
						if(success)
						{
							// The status record is looked up by HNoteId, not Id, and it is updated
							// only after the email reports success.
							var status = await checkStatusRepository.Get(MarineInformationModel.HNoteId);
							status.HNoteStatus = Status.Submitted;
							await checkStatusRepository.UpdateHNoteStatusAsync(status);
						}
						else
						{
							// If sending fails without throwing, the note stays saved, a toast
							// reports it, and the page still navigates back.
							toast = dialogs.Toast(new ToastConfig("No email service available") { Duration = TimeSpan.FromSeconds(4) });
						}
						dialog.Hide();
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

			// Reached after a failed validation, a declined confirmation or a finished attempt.
			isSaving = false;
		}

		private void OnOpenPhotos()
		{
			NavigationService.NavigateTo("PhotosPage", PhotoModel);
		}

		private bool Validate(MarineInformationHNoteModel marineInformationHNoteModel)
		{
			// Only the rules in the "marineInformation" rule set run.
			ValidationResult results = marineInformationValidator.Validate(marineInformationHNoteModel, ruleSet: "marineInformation");

			if(!results.IsValid)
			{
				StringBuilder errorsBuilder = new StringBuilder();

				foreach(var failure in results.Errors)
				{
					// Each message is preceded by a newline, so failures "A" and "B" produce
					// newline, A, newline, B beneath the heading.
					errorsBuilder.Append(Environment.NewLine);
					errorsBuilder.Append(failure.ErrorMessage);
				}

				toast = validationDialog.Toast("Validation Errors:", errorsBuilder.ToString());
			}
			return results.IsValid;
		}

		public void OnDestroy()
		{
			// Only the most recent toast is disposed, because each toast replaces the field.
			if(toast != null)
			{
				toast.Dispose();
			}
		}
	}
}
