/*
 * Contract for moving files between outside storage and the app, clearing temporary files, and
 * resolving a relative photo path to a full one.
 */
using System;
using System.Threading.Tasks;

namespace HNote.Data
{
    public interface IFileHandler
    {
        Task<string> MoveFileFromStorageToApp(string curentFileLocation, Guid hnoteId);
        Task<string> MoveFileFromAppToExternalStorage(string curentFileLocation);
        Task DeleteTempFiles();
        string GetPhotoPath(string reletivePhotoLocation);
    }
}
