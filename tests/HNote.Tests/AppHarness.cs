using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using HNote.Data;
using HNote.Data.Repositories;
using HNote.Shared;
using SQLite.Net.Platform.Generic;
using Xunit;

namespace HNote.Tests
{
    /// <summary>
    /// Plays the phone for a test: launches the app through AppBootstrapper, keeps the page stack,
    /// gives the external folder, and is the console the dialogs print to and read from.
    /// </summary>
    internal sealed class AppHarness : INavigationService, IExternalFolderLocation, IDisposable
    {
        private readonly List<string> pages = new List<string>();
        private readonly StringWriter screen = new StringWriter();

        private AppHarness(string folder)
        {
            Folder = folder;
            ExternalFolder = Directory.CreateDirectory(Path.Combine(folder, "external")).FullName;
        }

        public string Folder { get; private set; }

        public string ExternalFolder { get; private set; }

        public ViewModelLocator Locator { get; private set; }

        public object LastParameter { get; private set; }

        public string Screen
        {
            get { lock (this.screen) { return this.screen.ToString(); } }
        }

        public string CurrentPageKey
        {
            get { lock (this.pages) { return this.pages.Count > 0 ? this.pages[this.pages.Count - 1] : null; } }
        }

        /// <summary>
        /// Launches the app on a new database and profile, or, given an earlier launch, on its
        /// database and profile again. A registered user has accepted the licence and saved
        /// vessel details.
        /// </summary>
        public static AppHarness Launch(AppHarness previous = null, bool registered = false)
        {
            var app = new AppHarness(previous != null ? previous.Folder : Directory.CreateTempSubdirectory("hnote-").FullName);
            string profile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "H-Note", "blobs.db");
            if (previous == null && File.Exists(profile))
            {
                File.Delete(profile);
            }

            if (registered)
            {
                var users = new UserRepository();
                users.GetUserDetails().Wait();
                users.UserDetails.Name = "Ann Mariner";
                users.UserDetails.Email = "ann@example.org";
                users.UserDetails.OnVessel = true;
                users.UserDetails.VesselName = "Cutter";
                users.UserDetails.ImoNumber = "9074729";
                users.AcceptEula().Wait();
                users.SaveUserDetails().Wait();
            }

            SimpleIoc.Default.Reset();
            Messenger.Reset();
            Console.SetOut(TextWriter.Synchronized(app.screen));
            app.Locator = AppBootstrapper.Start(new SQLitePlatformGeneric(), Path.Combine(app.Folder, "hnote.db3"), app, app);

            // The start opens its first page once the profile has loaded.
            Eventually(() => app.CurrentPageKey != null);
            return app;
        }

        /// <summary>
        /// The lines the user will type at the next questions.
        /// </summary>
        public void Answer(params string[] lines)
        {
            Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
        }

        /// <summary>
        /// Turns the phone's mail app on, writing into a new outbox folder, until Dispose.
        /// </summary>
        public string UseOutbox()
        {
            string outbox = Directory.CreateDirectory(Path.Combine(Folder, "outbox")).FullName;
            Environment.SetEnvironmentVariable("HNOTE_OUTBOX", outbox);
            return outbox;
        }

        public void WaitForPage(string pageKey)
        {
            Eventually(() => CurrentPageKey == pageKey);
        }

        /// <summary>
        /// Waits up to ten seconds for work that the app starts without awaiting.
        /// </summary>
        public static void Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(50);
            }

            Assert.True(condition());
        }

        public void GoBack()
        {
            lock (this.pages)
            {
                if (this.pages.Count > 0)
                {
                    this.pages.RemoveAt(this.pages.Count - 1);
                }
            }
        }

        public void NavigateTo(string pageKey)
        {
            NavigateTo(pageKey, null);
        }

        public void NavigateTo(string pageKey, object parameter)
        {
            lock (this.pages)
            {
                this.pages.Add(pageKey);
                LastParameter = parameter;
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HNOTE_OUTBOX", null);
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            Console.SetIn(new StreamReader(Console.OpenStandardInput()));
        }
    }

    /// <summary>
    /// The platform's folder outside the app, for tests that make a FileHandler of their own.
    /// </summary>
    internal class ExternalStorage : IExternalFolderLocation
    {
        public string ExternalFolder { get; set; }
    }
}
