/*
 * Copies new photos into app storage and resolves stored relative photo paths, passing both jobs
 * to IFileHandler.
 */
using System;
using System.Threading.Tasks;

namespace HNote.Data
{
    public class PhotoStorage : IPhotoStorage
    {
        private readonly IFileHandler fileHandler;

        public PhotoStorage(IFileHandler fileHandler)
        {
            if (fileHandler == null)

                throw new ArgumentNullException("fileHandler");

            this.fileHandler = fileHandler;
        }

        /// <summary>
        /// Only a photo with Id 0 is copied, and it gets a new relative location. A photo that
        /// already has a nonzero Id keeps its stored location unchanged.
        /// </summary>
        public async Task<string> StorePhoto(PhotoModel photo, Guid hnoteId)
        {
            if (photo.Id == 0)
            {
                return await fileHandler.MoveFileFromStorageToApp(photo.FileLocation, hnoteId);
            }

            return photo.FileLocation;
        }

        public string RetrievePhoto(string reletivePhotoLocation)
        {
            return fileHandler.GetPhotoPath(reletivePhotoLocation);
        }
    }
}
