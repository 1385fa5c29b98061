/*
 * Backs a page that lists H-Notes in two collections, drafts and submitted, each filled from the
 * check-status repository by filtering on status and ordering newest first. The constructor only
 * creates empty collections, so GetDraftStatus and GetSubmittedStatus must be called to populate
 * them, and each call clears and refills its own list. The edit command turns the note's type name
 * into a page key through editPageLookup and navigates with the note id. The two delete commands
 * remove the status from the repository, then remove the matching entry by Id from their own
 * collection.
 */
using System;
using Acr.UserDialogs;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Views;
using HNote.Data;
using System.Collections.ObjectModel;
using HNote.Data.Interfaces;
using System.Linq.Expressions;
using GalaSoft.MvvmLight.Command;
using HNote.Core.Utilities;

namespace HNote.Shared
{
    public class CheckStatusViewModel : PageViewModel
    {
        private readonly IUserDialogs dialogs;
        private readonly ICheckStatusRepository checkStatusRepository;
        private RelayCommand<HNoteStatusModel> editHNoteCommand;
        private RelayCommand<HNoteStatusModel> deleteDraftHNoteCommand;
        private RelayCommand<HNoteStatusModel> deleteSubmittedHNoteCommand;

        public RelayCommand<HNoteStatusModel> EditHNoteCommand
        {
            get
            {
                // The command is created on first access and cached; CanExecute rejects null, and
                // the body repeats that check so a direct Execute call with null returns before
                // dereferencing.
                return editHNoteCommand ??
                       (editHNoteCommand = new RelayCommand<HNoteStatusModel>(hNoteStatusModel =>
                       {
                           if (!editHNoteCommand.CanExecute(hNoteStatusModel))
                               return;

                           var editPageKey = string.Empty;
                           // A type name with no entry in editPageLookup does nothing; for example
                           // "EncHNoteModel" navigates to "EncPage" with the note's HNoteId.
                           if (editPageLookup.TryGetValue(hNoteStatusModel.HNote.HNoteType, out editPageKey))
                               NavigationService.NavigateTo(editPageKey, new HNoteNavigationParameter { Id = hNoteStatusModel.HNoteId });
                       },
                        hNoteStatus => hNoteStatus != null));
            }
        }

        public RelayCommand<HNoteStatusModel> DeleteDraftHNoteCommand
        {
            get
            {
                return deleteDraftHNoteCommand ??
                       (deleteDraftHNoteCommand = new RelayCommand<HNoteStatusModel>(async hNoteStatusModel =>
                       {
                           if (!deleteDraftHNoteCommand.CanExecute(hNoteStatusModel))
                               return;

                           // The repository delete is awaited first, so the entry leaves the list
                           // only after it completes; if it throws, the list is left unchanged.
                           await checkStatusRepository.DeleteHNoteStatusAsync(hNoteStatusModel);

                           // Matching is by Id rather than by reference, so a different instance
                           // with the same Id is still removed.
                           var status = DraftHNotes.FirstOrDefault(i => i.Id == hNoteStatusModel.Id);
                           if (status != null)
                               DraftHNotes.Remove(status);
                       },
                        hNoteStatus => hNoteStatus != null));
            }
        }

        public RelayCommand<HNoteStatusModel> DeleteSubmittedHNoteCommand
        {
            get
            {
                return deleteSubmittedHNoteCommand ??
                       (deleteSubmittedHNoteCommand = new RelayCommand<HNoteStatusModel>(async hNoteStatusModel =>
                       {
                           if (!deleteSubmittedHNoteCommand.CanExecute(hNoteStatusModel))
                               return;

                           await checkStatusRepository.DeleteHNoteStatusAsync(hNoteStatusModel);

                           // Same steps as the draft delete, but only SubmittedHNotes is searched,
                           // so an entry in DraftHNotes is never touched.
                           var status = SubmittedHNotes.FirstOrDefault(i => i.Id == hNoteStatusModel.Id);
                           if (status != null)
                               SubmittedHNotes.Remove(status);
                       },
                        hNoteStatus => hNoteStatus != null));
            }
        }

        /// <summary>
        /// Keys are compared against HNote.HNoteType and values are navigation page keys; entries
        /// are added once in the constructor, and Add would throw on a repeated key.
        /// </summary>
        private Dictionary<string, string> editPageLookup = new Dictionary<string, string>();

        public CheckStatusViewModel(INavigationService navigationService,
            IUserDialogs dialogs,
            ICheckStatusRepository hNoteRepository,
            IPhotoStorage photoStorage) : base(navigationService)
        {
            if (dialogs == null)
                throw new ArgumentNullException(nameof(dialogs));

            this.dialogs = dialogs;
            this.checkStatusRepository = hNoteRepository;

            this.Title = "Manage H-Notes";
            ShowSettingsCog = true;
            ShowBackArrow = true;

            // The collections are created once and later only cleared and refilled, so views bound
            // to these instances keep receiving change notifications.
            this.DraftHNotes = new ObservableCollection<HNoteStatusModel>();
            this.SubmittedHNotes = new ObservableCollection<HNoteStatusModel>();

            this.editPageLookup.Add("ChartHNoteModel", "ChartPage");
            this.editPageLookup.Add("EncHNoteModel", "EncPage");
            this.editPageLookup.Add("MarineInformationHNoteModel", "MarineInformationPage");
            this.editPageLookup.Add("PortInformationHNoteModel", "PortInformationPage");
            this.editPageLookup.Add("PublicationHNoteModel", "PublicationPage");
        }

        public ObservableCollection<HNoteStatusModel> DraftHNotes { get; private set; }

        public ObservableCollection<HNoteStatusModel> SubmittedHNotes { get; private set; }


        public async Task GetDraftStatus()
        {
            // Cleared before the query is awaited, so the list shows empty while results load.
            DraftHNotes.Clear();

            // Both sides are cast to int, so the test compares the enum's underlying values.
            var allHNotes = await checkStatusRepository.GetAll(note => (int)note.HNoteStatus == (int)Status.Draft);

            // Newest UtcTimestamp comes first; every status must carry a non-null HNote or the
            // sort throws.
            var orderedHNotes = allHNotes.OrderByDescending(status => status.HNote.UtcTimestamp);

            DraftHNotes.AddRange(orderedHNotes);
        }

        public async Task GetSubmittedStatus()
        {
            SubmittedHNotes.Clear();

            // Same flow as GetDraftStatus, selecting the Submitted status instead.
            var allHNotes = await checkStatusRepository.GetAll(note => (int)note.HNoteStatus == (int)Status.Submitted);

            var orderedHNotes = allHNotes.OrderByDescending(status => status.HNote.UtcTimestamp);

            SubmittedHNotes.AddRange(orderedHNotes);
        }
    }
}
