using System.IO;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using HNote.Data;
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
        public async Task PhotosArePickedTakenShownDeletedCappedAndStoredWithTheNote()
        {
            using (var app = AppHarness.Launch(registered: true))
            {
                var chart = app.Locator.Chart;
                chart.CreateModel();
                chart.OpenPhotoCommand.Execute(null);
                var photos = app.Locator.Photos;
                photos.Model = (PhotoLocationModel)app.LastParameter;
                photos.AlignPhoto();

                string picture = Path.Combine(app.Folder, "pier.jpg");
                File.WriteAllText(picture, "pier");
                app.Answer(picture);
                photos.GalleryCommand.Execute(null);
                AppHarness.Eventually(() => photos.ChosenPhotos.Count == 1);
                photos.TakePhotoCommand.Execute(null);
                AppHarness.Eventually(() => photos.ChosenPhotos.Count == 2);
                string picked = photos.ChosenPhotos[0].ImageViewLocation;

                string shown = null;
                Messenger.Default.Register<ShowPhotoPubSub>(this, message => shown = message.PhotoLocation);
                photos.ChosenPhotos[0].ImageClickCommand.Execute(null);
                Assert.Equal(picked, shown);

                app.Answer("y");
                photos.ChosenPhotos[1].DeleteCommand.Execute(null);
                AppHarness.Eventually(() => photos.ChosenPhotos.Count == 1);

                photos.ChosenPhotos[0].filesize = 9 * 1024 * 1024;
                photos.CalculateTotalFileSizeUsage();
                photos.SavePhotosCommand.Execute(null);
                Assert.Contains("Maximum filesize exceeded, please remove some photos", app.Screen);
                Assert.Empty(chart.PhotoModel.PhotoFileLocations);

                photos.ChosenPhotos[0].filesize = 4 * 1024 * 1024;
                photos.CalculateTotalFileSizeUsage();
                Assert.Equal("Using: 4.00MB out of 8MB", photos.MegUsedText);
                app.Answer("y");
                Assert.True(await photos.ShouldSaveBeforeCancel());
                Assert.Equal(new[] { picked }, chart.PhotoModel.PhotoFileLocations);

                await chart.SaveOnCancel(true);
                string stored = Assert.Single(chart.ChartModel.Photos).FileLocation;
                Assert.StartsWith(Path.Combine("hnote", chart.ChartModel.Id.ToString()), stored);
                Assert.Equal("pier", File.ReadAllText(SimpleIoc.Default.GetInstance<IPhotoStorage>().RetrievePhoto(stored)));
                Assert.False(File.Exists(picked));
            }
        }

        [Fact]
        public async Task ManagePageListsDraftsNewestFirstAndOpensOrDeletesThem()
        {
            using (var app = AppHarness.Launch(registered: true))
            {
                var backdoor = new AppBackdoor();
                var manage = app.Locator.CheckStatus;
                backdoor.CreateChartHNote("X", "123", "Y");
                AppHarness.Eventually(() => manage.GetDraftStatus().Wait(1000) && manage.DraftHNotes.Count == 1);
                backdoor.CreateEncHNote("GB123456");
                AppHarness.Eventually(() => manage.GetDraftStatus().Wait(1000) && manage.DraftHNotes.Count == 2);
                var newest = manage.DraftHNotes[0];
                Assert.Equal("EncHNoteModel", newest.HNote.HNoteType);

                manage.EditHNoteCommand.Execute(newest);
                Assert.Equal("EncPage", app.CurrentPageKey);
                Assert.Equal(newest.HNoteId, ((HNoteNavigationParameter)app.LastParameter).Id);

                manage.DeleteDraftHNoteCommand.Execute(manage.DraftHNotes[1]);
                AppHarness.Eventually(() => manage.DraftHNotes.Count == 1);
                await manage.GetDraftStatus();
                Assert.Equal(newest.Id, Assert.Single(manage.DraftHNotes).Id);
            }
        }
    }
}
