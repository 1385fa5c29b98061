/*
 * Tests UserRepository and FileHandler directly, without the app harness. The profile test clears
 * the H-Note cache folder under local application data, so the first read has to create a default
 * profile. It then accepts the EULA, saves a name, has a fresh repository read both back, and
 * finally plants an unreadable value under the profile key. The file test copies a small file into
 * app storage under hnote and the note id, then copies it out to an external folder. It then
 * deletes the external temp copies while the app copy stays.
 */
using System;
using System.IO;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using HNote.Data;
using HNote.Data.Repositories;
using Newtonsoft.Json;
using Xunit;

namespace HNote.Tests
{
    /// <summary>
    /// The user profile kept by UserRepository in the local cache, and the photo files moved by
    /// FileHandler through app storage and external storage.
    /// </summary>
    public class UserStoreAndFileTests
    {
        /// <summary>
        /// Each wait on GetUserDetails is bounded, so a read that never completes fails the test.
        /// </summary>
        static readonly TimeSpan Patience = TimeSpan.FromSeconds(20);

        [Fact]
        public async Task FirstRunStoresANewProfileAndANewRepositoryReadsTheSavedOneFromDisk()
        {
            string cacheFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "H-Note");
            if (Directory.Exists(cacheFolder))
            {
                // Removing the cache makes this a first run with no saved profile.
                Directory.Delete(cacheFolder, true);
            }

            var repository = new UserRepository();
            var profile = await repository.GetUserDetails().WaitAsync(Patience);

            Assert.False(profile.EulaAccepted);
            Assert.False(profile.UserDetailsSaved);
            // The first read already writes the new profile to the cache folder.
            Assert.NotEmpty(Directory.GetFiles(cacheFolder));

            await repository.AcceptEula().WaitAsync(Patience);
            repository.UserDetails.Name = "Ann Mariner";
            await repository.SaveUserDetails().WaitAsync(Patience);

            // A second instance has no in-memory profile, so it must load what the first one
            // saved.
            var later = new UserRepository();
            var saved = await later.GetUserDetails().WaitAsync(Patience);

            Assert.True(later.EulaAccepted);
            Assert.True(later.UserDetailsSaved);
            Assert.Equal("Ann Mariner", saved.Name);

            // A profile that can't be read fails the read instead of leaving it waiting.
            await BlobCache.LocalMachine.InsertObject("userdetails", "not a profile");
            await Assert.ThrowsAsync<JsonSerializationException>(() => later.GetUserDetails().WaitAsync(Patience));
        }

        [Fact]
        public async Task APhotoIsCopiedIntoTheAppThenOutToExternalStorageWhoseTempFilesAreThenDeleted()
        {
            string work = Path.Combine(Path.GetTempPath(), "hnote-files-" + Guid.NewGuid().ToString("N"));
            string external = Path.Combine(work, "external");
            Directory.CreateDirectory(external);
            string picture = Path.Combine(work, "harbour.jpg");
            // Seven arbitrary bytes, compared after each copy.
            byte[] content = { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };
            File.WriteAllBytes(picture, content);
            var noteId = Guid.NewGuid();
            var handler = new FileHandler(new ExternalStorage { ExternalFolder = external });

            try
            {
                // The returned path is relative, not absolute.
                string relative = await handler.MoveFileFromStorageToApp(picture, noteId);

                Assert.Equal(Path.Combine("hnote", noteId.ToString()), Path.GetDirectoryName(relative));
                // The stored name carries a prefix followed by an underscore and the original file
                // name.
                Assert.EndsWith("_harbour.jpg", relative);
                string inApp = handler.GetPhotoPath(relative);
                // Relative paths resolve against the personal folder, which TestSetup places under
                // the temporary home.
                Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), relative), inApp);
                Assert.Equal(content, File.ReadAllBytes(inApp));
                // The source file is still there after the call.
                Assert.True(File.Exists(picture));

                string outside = await handler.MoveFileFromAppToExternalStorage(inApp);

                // The external copy keeps the app file's name under an hnote subfolder.
                Assert.Equal(Path.Combine(external, "hnote", Path.GetFileName(inApp)), outside);
                Assert.Equal(content, File.ReadAllBytes(outside));

                await handler.DeleteTempFiles();

                Assert.Empty(Directory.GetFiles(Path.Combine(external, "hnote")));
                // DeleteTempFiles clears only the external hnote folder.
                Assert.True(File.Exists(inApp));
            }
            finally
            {
                // Only the work folder is removed; the app copy stays under the temporary home.
                Directory.Delete(work, true);
            }
        }
    }
}
