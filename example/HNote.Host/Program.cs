using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Views;
using HNote.Data;
using HNote.Shared;
using SQLite.Net.Platform.Generic;

namespace HNote.Host
{
    /// <summary>
    /// Stands in for the phone at launch: the console is the screen, a folder is the external
    /// storage, and the database lives under the user's personal folder. Prints the first page.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            string personal = Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
            var navigationService = new ConsoleNavigationService();

            AppBootstrapper.Start(new SQLitePlatformGeneric(), Path.Combine(personal, "hnote.db3"), new ExternalStorage(Path.Combine(personal, "HNote", "External")), navigationService);

            // The start opens its first page once the user's profile has loaded.
            return navigationService.FirstPage.Wait(TimeSpan.FromSeconds(30)) ? 0 : 1;
        }
    }

    /// <summary>
    /// Prints each page key it opens and keeps a back stack.
    /// </summary>
    public class ConsoleNavigationService : INavigationService
    {
        private readonly Stack<string> backStack = new Stack<string>();
        private readonly TaskCompletionSource<string> firstPage = new TaskCompletionSource<string>();

        public string CurrentPageKey { get; private set; }

        public Task<string> FirstPage
        {
            get { return firstPage.Task; }
        }

        public void GoBack()
        {
            CurrentPageKey = backStack.Count > 0 ? backStack.Pop() : null;
            Console.WriteLine(CurrentPageKey);
        }

        public void NavigateTo(string pageKey)
        {
            NavigateTo(pageKey, null);
        }

        public void NavigateTo(string pageKey, object parameter)
        {
            if (CurrentPageKey != null)
            {
                backStack.Push(CurrentPageKey);
            }

            CurrentPageKey = pageKey;
            Console.WriteLine(pageKey);
            firstPage.TrySetResult(pageKey);
        }
    }

    /// <summary>
    /// The folder that stands for the phone's external storage.
    /// </summary>
    public class ExternalStorage : IExternalFolderLocation
    {
        public ExternalStorage(string path)
        {
            Directory.CreateDirectory(path);
            ExternalFolder = path;
        }

        public string ExternalFolder { get; private set; }
    }
}
