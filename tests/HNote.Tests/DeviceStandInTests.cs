/*
 * Tests ObjectLocationViewModel's phone-location command and EmailClient's chart mail, steered
 * through environment variables and the console. WithSetting supplies the position in
 * HNOTE_POSITION and the outbox in HNOTE_OUTBOX, and clears the variable again whatever happens.
 * Run types dialog answers into Console.In and collects the dialog text written to Console.Out.
 * The mail tests build a real UserRepository and FileHandler in a new folder under HOME and read
 * the message file the send leaves in the outbox.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using HNote.Data;
using HNote.Data.Models;
using HNote.Data.Repositories;
using HNote.Shared;
using Xunit;

namespace HNote.Tests
{
    /// <summary>
    /// The phone's GPS, dialogs and mail app, through ObjectLocationViewModel and EmailClient.
    /// </summary>
    public class DeviceStandInTests
    {
        /// <summary>
        /// Decimal degrees, latitude then longitude: 51.023055 splits into 51 01 3833 north and
        /// -3.078333 into 003 04 7000 west.
        /// </summary>
        const string Position = "51.023055,-3.078333";

        [Fact]
        public async Task UsingThePhoneLocationFillsTheSixFieldsAndTheHemispheres()
        {
            // The hemispheres start opposite to the expected ones, which shows the location
            // overwrites them.
            var model = new ObjectLocationViewModel(UserDialogs.Instance) { SelectedLat = "S", SelectedLong = "E" };

            // Nothing is typed because empty fields are filled without a question; LongDecimal
            // being set marks the end of the fill.
            await WithSetting("HNOTE_POSITION", Position, () => Run(model, "", _ => model.LongDecimal != null));

            Assert.Equal(new[] { "N", "51", "01", "3833" }, Lat(model));
            Assert.Equal(new[] { "W", "003", "04", "7000" }, Long(model));
        }

        [Fact]
        public async Task AFilledPositionIsKeptWhenTheUserAnswersNoToOverwritingIt()
        {
            // All six fields already hold values, which makes the command ask before overwriting.
            var model = new ObjectLocationViewModel(UserDialogs.Instance)
            {
                LatDegrees = "10", LatMinutes = "20", LatDecimal = "3000", LongDegrees = "040", LongMinutes = "50", LongDecimal = "6000"
            };

            // "no" answers the overwrite question; the wait ends once the question appears, plus
            // Run's extra 100 ms.
            string screen = await WithSetting("HNOTE_POSITION", Position, () => Run(model, "no\n", text => text.Contains("overwrite")));

            Assert.Contains("Do you want to overwrite your longitude and latitude?", screen);
            // The fields keep their values and the hemispheres keep their defaults.
            Assert.Equal(new[] { "N", "10", "20", "3000" }, Lat(model));
            Assert.Equal(new[] { "W", "040", "50", "6000" }, Long(model));
        }

        [Fact]
        public async Task WithoutLocationServicesTheUserIsToldAndNothingChanges()
        {
            var model = new ObjectLocationViewModel(UserDialogs.Instance);

            // HNOTE_POSITION is not set here, and the command is expected to report the location
            // as unavailable.
            string screen = await Run(model, "", text => text.Contains("Location Services Disabled"));

            Assert.Contains("Location Services Disabled", screen);
            // The hemispheres default to N and W while the number fields stay null.
            Assert.Equal(new[] { "N", null, null, null }, Lat(model));
            Assert.Equal(new[] { "W", null, null, null }, Long(model));
        }

        [Fact]
        public async Task AChartNoteIsMailedWithTheSendersDetailsAndItsPhotosCopiedOutAsAttachments()
        {
            var (client, files, work) = await NewEmailClient();
            string outbox = Directory.CreateDirectory(Path.Combine(work, "outbox")).FullName;
            var note = new ChartHNoteModel { Id = Guid.NewGuid(), Affects = "X,123,Y", Edition = "7", Observation = "Light unlit" };
            foreach (string name in new[] { "pier.jpg", "buoy.jpg" })
            {
                // Each file is written into the work folder and moved into app storage, and the
                // stored location FileHandler returns is kept on the photo.
                File.WriteAllText(Path.Combine(work, name), name);
                note.Photos.Add(new PhotoModel { FileLocation = await files.MoveFileFromStorageToApp(Path.Combine(work, name), note.Id) });
            }

            // With the outbox set, the send must return true and leave exactly one message file
            // there.
            bool sent = await WithSetting("HNOTE_OUTBOX", outbox, () => client.SendEmailChartHnote(note));

            Assert.True(sent);
            string message = File.ReadAllText(Assert.Single(Directory.GetFiles(outbox)));
            Assert.Contains("To: hnote-sdr@hydro-office.example\n", message);
            Assert.Contains("Subject: H-Note Mobile App – Chart Information\n", message);
            // The sender comes from the stored profile, and the chart appears as its Affects parts
            // joined without commas.
            foreach (string line in new[] { "Person Name: Ann Mariner", "Chart Affected: X123Y", "Edition: 7", "Observation: Light unlit" })
            {
                Assert.Contains(line + "\n", message);
            }

            foreach (var photo in note.Photos)
            {
                // Each photo is expected to be copied under its own file name into an hnote folder
                // inside the external folder, listed as an attachment with that path and holding
                // the same contents as the stored photo.
                string copy = Path.Combine(work, "external", "hnote", Path.GetFileName(photo.FileLocation));
                Assert.Contains($"Attachment: {copy}\n", message);
                Assert.Equal(File.ReadAllText(files.GetPhotoPath(photo.FileLocation)), File.ReadAllText(copy));
            }
        }

        [Fact]
        public async Task WithoutAMailAppNothingIsSent()
        {
            var (client, _, work) = await NewEmailClient();

            // With no outbox set the send returns false and no attachment folder is created.
            Assert.False(await client.SendEmailChartHnote(new ChartHNoteModel()));
            Assert.False(Directory.Exists(Path.Combine(work, "external", "hnote")));
        }

        /// <summary>
        /// The real UserRepository (with the sender's profile) and FileHandler, in a new work folder.
        /// </summary>
        static async Task<(EmailClient, FileHandler, string)> NewEmailClient()
        {
            // HOME must be set, since Path.Combine throws on null; the new Guid keeps runs apart.
            string work = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "mail-" + Guid.NewGuid().ToString("N"));
            var users = new UserRepository();
            await users.StoreUserDetails(new UserDetailsModel { Name = "Ann Mariner" });
            // The external folder is where attachment copies are written.
            var files = new FileHandler(new ExternalStorage { ExternalFolder = Directory.CreateDirectory(Path.Combine(work, "external")).FullName });
            return (new EmailClient(users, files), files, work);
        }

        /// <summary>
        /// Runs the command (async void) with the typed input until done holds for the model or
        /// the printed text, ten seconds at most, and gives the printed text.
        /// </summary>
        static async Task<string> Run(ObjectLocationViewModel model, string typed, Func<string, bool> done)
        {
            // The console streams are swapped so dialogs read the typed answers and write into
            // screen; the finally restores them even if the command or done throws.
            var (input, output, screen) = (Console.In, Console.Out, new StringWriter());
            Console.SetIn(new StringReader(typed));
            Console.SetOut(screen);
            try
            {
                model.UsePhoneLocationCommand.Execute(null);
                // Polls every 20 ms for up to 10,000 ms and carries on after the limit even if
                // done never held.
                for (int waited = 0; waited < 10000 && !done(screen.ToString()); waited += 20)
                {
                    await Task.Delay(20);
                }

                // The extra 100 ms lets the command finish the steps that come after the text or
                // field being watched.
                await Task.Delay(100);
            }
            finally
            {
                Console.SetIn(input);
                Console.SetOut(output);
            }

            return screen.ToString();
        }

        static string[] Lat(ObjectLocationViewModel m) => new[] { m.SelectedLat, m.LatDegrees, m.LatMinutes, m.LatDecimal };

        static string[] Long(ObjectLocationViewModel m) => new[] { m.SelectedLong, m.LongDegrees, m.LongMinutes, m.LongDecimal };

        static async Task<T> WithSetting<T>(string name, string value, Func<Task<T>> step)
        {
            // Environment variables are process-wide, so this one is set only for the step and
            // cleared in finally.
            Environment.SetEnvironmentVariable(name, value);
            try
            {
                return await step();
            }
            finally
            {
                Environment.SetEnvironmentVariable(name, null);
            }
        }
    }
}
