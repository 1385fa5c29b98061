/*
 * Drives the app through AppHarness as a registered user to test two pages: the photos page opened
 * from a chart note, and the page that lists saved notes. The first test fills a chart note and
 * opens its photos page. It picks two 5MB files, checks that the 8MB cap blocks saving until one
 * is deleted, then saves the kept photo to the chart and submits the note by email. The second
 * test seeds three notes through AppBackdoor and marks the non-ENC ones submitted through the
 * status repository. It then checks list order, edit navigation and deletion from both lists.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using HNote.Data;
using HNote.Data.Interfaces;
using HNote.Shared;
using HNote.Shared.Models;
using Xunit;

namespace HNote.Tests
{
    /// <summary>
    /// The photos page as a note page opens it, and the page that manages saved notes.
    /// </summary>
    public class PhotoAndManageTests
    {
        [Fact]
        public void PhotosAreCappedAtEightMegabytesShownFullScreenAndStoredWithTheSubmittedNote()
        {
            using (var app = AppHarness.Launch(registered: true))
            {
                var chart = app.Locator.Chart;
                chart.CreateModel();
                chart.Number = "123";
                NoteJobTests.FillNmWeekAndObservation(chart.NmViewModel, chart.SupportingViewModel);
                chart.OpenPhotoCommand.Execute(null);
                var photos = app.Locator.Photos;
                // OpenPhotoCommand leaves a PhotoLocationModel as the last navigation parameter,
                // and the test hands it to the photos view model before AlignPhoto.
                photos.Model = (PhotoLocationModel)app.LastParameter;
                photos.AlignPhoto();

                string picture = Path.Combine(app.Folder, "pier.jpg");
                File.WriteAllBytes(picture, new byte[5 * 1024 * 1024]);
                // Supplies two answers for the two gallery picks below, both naming the same 5MB
                // file.
                app.Answer(picture, picture);
                photos.GalleryCommand.Execute(null);
                // The pick completes asynchronously, so the count is polled rather than read at
                // once.
                AppHarness.Eventually(() => photos.ChosenPhotos.Count == 1);
                photos.GalleryCommand.Execute(null);
                AppHarness.Eventually(() => photos.ChosenPhotos.Count == 2);
                // Two picks of 5 * 1024 * 1024 bytes total 10MB, shown to two decimals against the
                // 8MB cap.
                Assert.Equal("Using: 10.00MB out of 8MB", photos.MegUsedText);
                photos.SavePhotosCommand.Execute(null);
                Assert.Contains("Maximum filesize exceeded, please remove some photos", app.Screen);
                // A save over the cap leaves the user on the photos page.
                Assert.Equal("PhotosPage", app.CurrentPageKey);

                // Answers the confirmation that the delete asks for.
                app.Answer("y");
                photos.ChosenPhotos[1].DeleteCommand.Execute(null);
                AppHarness.Eventually(() => photos.ChosenPhotos.Count == 1);
                // The location is recorded before the full-screen view so it can be matched
                // against the navigation parameter and the chart's saved list.
                string kept = photos.ChosenPhotos[0].ImageViewLocation;
                photos.ChosenPhotos[0].ImageClickCommand.Execute(null);
                Assert.Equal("PhotoFullScreenPage", app.CurrentPageKey);
                Assert.Equal(kept, app.LastParameter);
                app.GoBack();
                photos.SavePhotosCommand.Execute(null);
                // With 5MB now under the cap, the save succeeds and the chart keeps only the
                // remaining photo.
                Assert.Equal(new[] { kept }, chart.PhotoModel.PhotoFileLocations);

                // The chart number 123 sits between empty first and last fields in the expected
                // affects text.
                string message = NoteJobTests.SubmitByEmail(app, chart.SubmitCommand, ",123,");
                string stored = Assert.Single(chart.ChartModel.Photos).FileLocation;
                // Submitted photos are stored under hnote and the note's id.
                Assert.StartsWith(Path.Combine("hnote", chart.ChartModel.Id.ToString()), stored);
                Assert.Equal(5 * 1024 * 1024, new FileInfo(SimpleIoc.Default.GetInstance<IPhotoStorage>().RetrievePhoto(stored)).Length);
                // The folder the picked copy lived in is empty once the note is submitted.
                Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(kept)));
                Assert.Contains(Path.GetFileName(stored), message);
            }
        }

        [Fact]
        public async Task ManagePageListsNotesNewestFirstAndOpensOrDeletesThem()
        {
            using (var app = AppHarness.Launch(registered: true))
            {
                var backdoor = new AppBackdoor();
                var manage = app.Locator.CheckStatus;
                backdoor.CreateChartHNote("X", "123", "Y");
                // GetDraftStatus is waited on for up to a second per poll until the backdoor's
                // note shows up.
                AppHarness.Eventually(() => manage.GetDraftStatus().Wait(1000) && manage.DraftHNotes.Count == 1);
                backdoor.CreateEncHNote("GB123456");
                AppHarness.Eventually(() => manage.GetDraftStatus().Wait(1000) && manage.DraftHNotes.Count == 2);
                backdoor.CreatePublicationHNote("NP100", "12");
                AppHarness.Eventually(() => manage.GetDraftStatus().Wait(1000) && manage.DraftHNotes.Count == 3);
                // Newest first: the publication note made last comes first.
                Assert.Equal(new[] { "NP100", "GB123456", "X,123,Y" }, manage.DraftHNotes.Select(s => s.HNote.Affects));
                var statuses = SimpleIoc.Default.GetInstance<ICheckStatusRepository>();
                // The ENC note stays a draft, so each list has a known content.
                foreach (var status in manage.DraftHNotes.Where(s => s.HNote.HNoteType != "EncHNoteModel"))
                {
                    status.HNoteStatus = Status.Submitted;
                    await statuses.UpdateHNoteStatusAsync(status);
                }

                // Both lists are reloaded so they reflect the status changes.
                await manage.GetDraftStatus();
                await manage.GetSubmittedStatus();
                var draft = Assert.Single(manage.DraftHNotes);
                Assert.Equal(new[] { "NP100", "X,123,Y" }, manage.SubmittedHNotes.Select(s => s.HNote.Affects));

                manage.EditHNoteCommand.Execute(draft);
                // The remaining draft is the ENC note, so editing opens the ENC page with its id.
                Assert.Equal("EncPage", app.CurrentPageKey);
                Assert.Equal(draft.HNoteId, ((HNoteNavigationParameter)app.LastParameter).Id);

                // Index 1 of the submitted list is the chart note, because the list is newest
                // first.
                var chart = manage.SubmittedHNotes[1];
                manage.DeleteDraftHNoteCommand.Execute(draft);
                manage.DeleteSubmittedHNoteCommand.Execute(chart);
                AppHarness.Eventually(() => manage.DraftHNotes.Count == 0 && manage.SubmittedHNotes.Count == 1);
                Assert.Null(await SimpleIoc.Default.GetInstance<IChartRepository>().Get(chart.HNoteId));
                // Deleting the chart note removes it from both the chart repository and the status
                // list.
                Assert.Equal(new[] { "NP100" }, (await statuses.GetAll()).Select(s => s.HNote.Affects));
            }
        }
    }
}
