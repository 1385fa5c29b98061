/*
 * Copies files between local app storage and an external folder, using PCLStorage. Photos are
 * copied into a per-note folder under local storage and referred to afterwards by a path relative
 * to the storage root, which GetPhotoPath turns back into a full path. Exports go into a fixed
 * subfolder of the external folder, which DeleteTempFiles later empties. Each method creates its
 * target folder on demand before using it.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using PCLStorage;

namespace HNote.Data
{
    public class FileHandler : IFileHandler
    {
        /// <summary>
        /// Name of the subfolder used both under local storage and under the external folder.
        /// </summary>
        private const string hNOTE_LOCATION = "hnote";

        private readonly IFileSystem fileSystem;
        private readonly IExternalFolderLocation externalFolderLocation;

        public FileHandler(IExternalFolderLocation externalFolderLocation)
        {
            fileSystem = FileSystem.Current;
            this.externalFolderLocation = externalFolderLocation;
        }

        /// <summary>
        /// Returns a path relative to the storage root, such as
        /// hnote/&lt;hnoteId&gt;/&lt;guid&gt;_IMG_1.jpg. The source file is read but not deleted
        /// here.
        /// </summary>
        public async Task<string> MoveFileFromStorageToApp(string curentFileLocation, Guid hnoteId)
        {
            var hnoteFolderLocation = PortablePath.Combine(fileSystem.LocalStorage.Path, hNOTE_LOCATION,hnoteId.ToString());

            IFile hnoteFile = await fileSystem.LocalStorage.GetFileAsync(curentFileLocation);

            // Creates the per-note folder only when it is missing, so the FailIfExists option is
            // not hit for the second and later photos of the same note.
            if (await fileSystem.LocalStorage.CheckExistsAsync(hnoteFolderLocation) == ExistenceCheckResult.NotFound)
            {
                await fileSystem.LocalStorage.CreateFolderAsync(hnoteFolderLocation, CreationCollisionOption.FailIfExists);
            }

            IFolder folder = await fileSystem.LocalStorage.GetFolderAsync(hnoteFolderLocation);

            // The fresh Guid prefix gives each copy its own name, so two photos both named
            // IMG_1.jpg for one note do not overwrite each other.
            var newFile = await folder.CreateFileAsync(string.Format("{0}_{1}", Guid.NewGuid(), hnoteFile.Name), CreationCollisionOption.ReplaceExisting);

            using (var oldStream = await hnoteFile.OpenAsync(FileAccess.Read))
            using (var newStream = await newFile.OpenAsync(FileAccess.ReadAndWrite))
            {
                oldStream.CopyTo(newStream);
            }

            // Relative to the local storage root, unlike the absolute folder path built above;
            // GetPhotoPath adds the root back.
            return PortablePath.Combine(hNOTE_LOCATION, hnoteId.ToString(), newFile.Name);
        }

        public async Task<string> MoveFileFromAppToExternalStorage(string curentFileLocation)
        {
            var externalFolder = await fileSystem.GetFolderFromPathAsync(PortablePath.Combine(externalFolderLocation.ExternalFolder));
            
            IFile hnoteFile = await fileSystem.LocalStorage.GetFileAsync(curentFileLocation);
            string hnoteExternalLocation = PortablePath.Combine(externalFolder.Path, hNOTE_LOCATION);

            if (await externalFolder.CheckExistsAsync(hnoteExternalLocation) == ExistenceCheckResult.NotFound)
            {
                await externalFolder.CreateFolderAsync(hnoteExternalLocation, CreationCollisionOption.FailIfExists);
            }

            IFolder externalSpecificFolder = await externalFolder.GetFolderAsync(hnoteExternalLocation);

            // Keeps the source's name, so exporting the same file twice overwrites the earlier
            // copy.
            var newFile = await externalSpecificFolder.CreateFileAsync(hnoteFile.Name, CreationCollisionOption.ReplaceExisting);

            using (var oldStream = await hnoteFile.OpenAsync(FileAccess.Read))
            using (var newStream = await newFile.OpenAsync(FileAccess.ReadAndWrite))
            {
                oldStream.CopyTo(newStream);
            }

            // Returns an absolute path, unlike the relative path returned for photos copied into
            // local storage.
            return newFile.Path;
        }

        public async Task DeleteTempFiles()
        {
            var externalFolder = await fileSystem.GetFolderFromPathAsync(PortablePath.Combine(externalFolderLocation.ExternalFolder));

            string hnoteExternalLocation = PortablePath.Combine(externalFolder.Path, hNOTE_LOCATION);

            if (await externalFolder.CheckExistsAsync(hnoteExternalLocation) == ExistenceCheckResult.NotFound)
            {
                await externalFolder.CreateFolderAsync(hnoteExternalLocation, CreationCollisionOption.FailIfExists);
            }

            IFolder externalSpecificFolder = await externalFolder.GetFolderAsync(hnoteExternalLocation);

            // Only files are listed and deleted, so subfolders stay. If the folder was only just
            // created above, it is empty and nothing is deleted.
            var files = await externalSpecificFolder.GetFilesAsync();

            foreach (var file in files)
            {
                await file.DeleteAsync();
            }
            
        }

        public string GetPhotoPath(string reletivePhotoLocation)
        {
            return PortablePath.Combine(fileSystem.LocalStorage.Path, reletivePhotoLocation);
        }
    }
}
