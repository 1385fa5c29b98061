/*
 * Stores a photo against a note id and resolves a stored relative photo location.
 */
using System;
using System.Threading.Tasks;

namespace HNote.Data
{
    public interface IPhotoStorage
    {
        Task<string> StorePhoto(PhotoModel photo, Guid hnoteId);
        string RetrievePhoto(string reletivePhotoLocation);
    }
}
