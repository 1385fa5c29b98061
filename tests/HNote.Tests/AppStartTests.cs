/*
 * Drives the whole app through AppHarness.Launch and checks which page the start-up and navigation
 * land on, using the view models that app.Locator exposes and the commands they carry. Each test
 * disposes its harness at the end of its using block. The second launch in the main-menu test
 * passes the first harness to Launch and expects the details saved in the first run to route that
 * start straight to the main menu. Profiles are written straight into Akavache's LocalMachine
 * cache under "userdetails" to steer what start-up reads back.
 */
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Akavache;
using GalaSoft.MvvmLight.Command;
using HNote.Data.Models;
using HNote.Shared;
using Xunit;

namespace HNote.Tests
{
    /// <summary>
    /// Launch routing, the licence, the user's details, the main menu and the backdoor, each
    /// through the app's own start.
    /// </summary>
    public class AppStartTests
    {
        [Fact]
        public void FirstLaunchOpensTheLicenceAndAcceptingItOpensUserDetails()
        {
            using (var app = AppHarness.Launch())
            {
                // A first launch is expected to show the licence before anything else.
                app.WaitForPage("EulaPage");
                var details = app.Locator.UserDetails;

                // A profile that can't be read leaves the licence unaccepted and the details
                // unsaved, with their pages open to try again.
                BlobCache.LocalMachine.InsertObject("userdetails", "not a profile").Wait();
                // Accept and save both run against the unreadable entry.
                app.Locator.Eula.AcceptEulaCommand.Execute(null);
                details.SaveUserDetailsCommand.Execute(null);
                // Both commands finish their work asynchronously, so the sleep gives them time
                // before the page key is checked; without it the assertion could pass before
                // either had acted.
                Thread.Sleep(1000);
                Assert.Equal("EulaPage", app.CurrentPageKey);
                // Replacing the unreadable entry with an empty but well-formed profile lets the
                // next accept go through.
                BlobCache.LocalMachine.InsertObject("userdetails", new UserDetailsModel()).Wait();

                app.Locator.Eula.AcceptEulaCommand.Execute(null);

                // The empty profile holds no valid details, so acceptance is expected to lead to
                // the details page rather than the main menu.
                app.WaitForPage("UserDetailsPage");
            }
        }

        [Fact]
        public void ValidUserDetailsOpenTheMainMenuNowAndAtTheNextLaunch()
        {
            using (var app = AppHarness.Launch())
            {
                app.WaitForPage("EulaPage");
                app.Locator.Eula.AcceptEulaCommand.Execute(null);
                app.WaitForPage("UserDetailsPage");
                var details = app.Locator.UserDetails;
                // OnVessel is set first so the vessel rules, such as the IMO number, apply to the
                // save.
                details.OnVessel = true;

                details.SaveUserDetailsCommand.Execute(null);
                // The validation toast reaches the screen asynchronously, so the test polls for
                // one message and only then checks the other without waiting.
                AppHarness.Eventually(() => app.Screen.Contains("'Imo Number' must not be empty."));
                Assert.Contains("'Name' must not be empty.", app.Screen);
                Assert.Equal("UserDetailsPage", app.CurrentPageKey);

                details.Name = "Ann Mariner";
                details.Email = "ann@example.org";
                details.VesselName = "Cutter";
                details.ImoNumber = "9074729";
                details.SaveUserDetailsCommand.Execute(null);
                // With every required field filled, the save moves on to the main menu.
                app.WaitForPage("SpringBoardPage");

                // A second start over the first run's stored state skips both the licence and the
                // details pages.
                using (var next = AppHarness.Launch(app))
                {
                    next.WaitForPage("SpringBoardPage");
                }
            }
        }

        [Fact]
        public void SettingsCogReopensUserDetailsAndSavingGoesBack()
        {
            using (var app = AppHarness.Launch(registered: true))
            {
                app.WaitForPage("SpringBoardPage");

                // The vessel name read next is the one from the registered profile, which shows
                // the details page opens with the stored profile loaded.
                app.Locator.SpringBoard.OpenSettings.Execute(null);
                app.WaitForPage("UserDetailsPage");
                Assert.Equal("Cutter", app.Locator.UserDetails.VesselName);
                // Details that are already valid save at once and return to the menu.
                app.Locator.UserDetails.SaveUserDetailsCommand.Execute(null);

                app.WaitForPage("SpringBoardPage");
            }
        }

        [Fact]
        public void EachMainMenuCommandOpensItsPage()
        {
            using (var app = AppHarness.Launch(registered: true))
            {
                var menu = app.Locator.SpringBoard;
                // Each pair couples a menu command with the page key it must open.
                var commands = new (RelayCommand Command, string Page)[]
                {
                    (menu.ChartButtonCommand, "ChartPage"),
                    (menu.EncButtonCommand, "EncPage"),
                    (menu.PublicationButtonCommand, "PublicationPage"),
                    (menu.PortInformationButtonCommand, "PortInformationPage"),
                    (menu.MarineLifeButtonCommand, "MarineInformationPage"),
                    (menu.CheckStatusButtonCommand, "CheckStatusPage")
                };

                foreach (var entry in commands)
                {
                    entry.Command.Execute(null);
                    // The key is read straight after Execute with no wait, so each navigation is
                    // expected to take effect synchronously.
                    Assert.Equal(entry.Page, app.CurrentPageKey);
                }
            }
        }

        [Fact]
        public void BackdoorSeedsOneDraftOfEachNoteType()
        {
            using (var app = AppHarness.Launch(registered: true))
            {
                var backdoor = new AppBackdoor();
                backdoor.CreateChartHNote("X", "123", "Y");
                backdoor.CreateEncHNote("GB123456");
                backdoor.CreatePublicationHNote("NP100", "12");
                backdoor.CreatePortInformationHNote("Bristol", "UK");
                backdoor.CreateMarineInformationHNote("Turtles", "Leatherback", "Certain");

                var manage = app.Locator.CheckStatus;
                // The five drafts are stored asynchronously, so the list is reloaded on every poll
                // until it holds all of them.
                AppHarness.Eventually(() =>
                {
                    manage.GetDraftStatus().Wait();
                    return manage.DraftHNotes.Count == 5;
                });
                // Sorting by type name makes the check independent of the order the drafts come
                // back in.
                Assert.Equal(
                    new[] { "ChartHNoteModel", "EncHNoteModel", "MarineInformationHNoteModel", "PortInformationHNoteModel", "PublicationHNoteModel" },
                    manage.DraftHNotes.Select(status => status.HNote.HNoteType).OrderBy(type => type));
            }
        }
    }
}
