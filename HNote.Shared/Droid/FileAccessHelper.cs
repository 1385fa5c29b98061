using System;
using System.IO;

namespace HNote.Droid
{
    public static class FileAccessHelper
    {
        /// <summary>
        /// Resolves a photo's stored location against the app's own folder, as
        /// FileHandler.GetPhotoPath does; an absolute location stays as it is.
        /// </summary>
        public static string GetLocalFilePath(string fileLocation)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), fileLocation);
        }
    }
}
