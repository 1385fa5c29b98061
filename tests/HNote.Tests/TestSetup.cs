using System;
using System.IO;
using System.Runtime.CompilerServices;

// The view models share global singletons (SimpleIoc.Default, Messenger.Default, the console), so
// the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace HNote.Tests
{
    /// <summary>
    /// Points the personal and application-data folders at a fresh temporary home before any test
    /// runs, so the profile cache, the picked photos and the app's storage stay out of the user's
    /// own folders.
    /// </summary>
    internal static class TestSetup
    {
        [ModuleInitializer]
        internal static void UseTemporaryHome()
        {
            string home = Path.Combine(Path.GetTempPath(), "hnote-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Environment.SetEnvironmentVariable("HNOTE_OUTBOX", null);
            Environment.SetEnvironmentVariable("HNOTE_POSITION", null);

            // The personal folder is the home's Documents folder, and only once it exists.
            Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
        }
    }
}
