// Replaces the Xam.Plugin.Media package (not served here): a device stand-in for the phone's
// gallery and camera. Picking asks on the console for a picture's path; the camera writes a blank
// placeholder picture.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        /// <summary>
        /// Folder under the personal folder where the picture is saved.
        /// </summary>
        public string Directory { get; set; }
        public string Name { get; set; }
        public bool SaveToAlbum { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public void Dispose()
        {
        }
    }

    public interface IMedia
    {
        bool IsPickPhotoSupported { get; }
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }

        /// <summary>
        /// Gives a copy of the picked picture, or null when the user cancels.
        /// </summary>
        Task<MediaFile> PickPhotoAsync();

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new ConsoleMedia();

        class ConsoleMedia : IMedia
        {
            /// <summary>
            /// A 1x1 grey baseline JPEG.
            /// </summary>
            static readonly byte[] BlankPicture = Convert.FromHexString(
                "FFD8" + "FFDB004300" + new string('1', 64).Replace("1", "01")
                + "FFC0000B080001000101011100"
                + "FFC4001400" + "01" + new string('0', 32) + "FFC4001410" + "01" + new string('0', 32)
                + "FFDA0008010100003F00" + "3F" + "FFD9");

            /// <summary>
            /// The personal folder, created when missing (GetFolderPath gives "" for a missing one).
            /// </summary>
            static string Personal
            {
                get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create); }
            }

            public bool IsPickPhotoSupported
            {
                get { return true; }
            }

            public bool IsCameraAvailable
            {
                get { return true; }
            }

            public bool IsTakePhotoSupported
            {
                get { return true; }
            }

            /// <summary>
            /// Copies the picture into HNote/Selected under the personal folder, under a new name
            /// so that two pictures of the same name do not overwrite each other. A blank line, the
            /// end of input or a path with no file cancels.
            /// </summary>
            public Task<MediaFile> PickPhotoAsync()
            {
                Console.WriteLine("Path of the picture to pick (blank to cancel):");
                string source = Console.In.ReadLine()?.Trim();
                if (string.IsNullOrEmpty(source))
                {
                    return Task.FromResult<MediaFile>(null);
                }

                if (!File.Exists(source))
                {
                    Console.WriteLine($"No picture at {source}");
                    return Task.FromResult<MediaFile>(null);
                }

                string folder = Path.Combine(Personal, "HNote", "Selected");
                Directory.CreateDirectory(folder);
                string copy = Path.Combine(folder, $"{Guid.NewGuid():N}_{Path.GetFileName(source)}");
                File.Copy(source, copy);
                return Task.FromResult(new MediaFile(copy));
            }

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                string path = Path.Combine(Personal, options.Directory ?? "", options.Name);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, BlankPicture);
                return Task.FromResult(new MediaFile(path));
            }
        }
    }
}
