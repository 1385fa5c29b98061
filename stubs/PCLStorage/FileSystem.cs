// Replaces the PCLStorage package (not served here): a working replacement over System.IO.
// Names are combined as Path.Combine does, so an absolute name stands for itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PCLStorage
{
    /// <summary>
    /// What a check for a name in a folder found.
    /// </summary>
    public enum ExistenceCheckResult
    {
        NotFound,
        FileExists,
        FolderExists
    }

    /// <summary>
    /// What to do when the file or folder being created is already there.
    /// </summary>
    public enum CreationCollisionOption
    {
        ReplaceExisting,
        FailIfExists
    }

    /// <summary>
    /// How a file is opened.
    /// </summary>
    public enum FileAccess
    {
        Read,
        ReadAndWrite
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }

        /// <summary>
        /// Gives the folder at the path, or null when there is none.
        /// </summary>
        Task<IFolder> GetFolderFromPathAsync(string path);
    }

    public interface IFolder
    {
        string Path { get; }
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> GetFileAsync(string name);
        Task<IList<IFile>> GetFilesAsync();
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task<IFolder> GetFolderAsync(string name);
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
    }

    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess);
        Task DeleteAsync();
    }

    public static class PortablePath
    {
        public static string Combine(params string[] paths)
        {
            return System.IO.Path.Combine(paths);
        }
    }

    /// <summary>
    /// The device's file system; LocalStorage is the app's own folder (the personal folder, as on
    /// the phone).
    /// </summary>
    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new DeviceFileSystem();

        class DeviceFileSystem : IFileSystem
        {
            /// <summary>
            /// Created when missing: on Linux the personal folder is ~/Documents, which
            /// GetFolderPath gives as "" until it exists.
            /// </summary>
            public IFolder LocalStorage
            {
                get { return new FileSystemFolder(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create)); }
            }

            public Task<IFolder> GetFolderFromPathAsync(string path)
            {
                return Task.FromResult<IFolder>(Directory.Exists(path) ? new FileSystemFolder(path) : null);
            }
        }
    }

    /// <summary>
    /// A folder on disk.
    /// </summary>
    public class FileSystemFolder : IFolder
    {
        public FileSystemFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            string path = Resolve(desiredName, option, File.Exists);
            File.WriteAllBytes(path, Array.Empty<byte>());

            return Task.FromResult<IFile>(new FileSystemFile(path));
        }

        public Task<IFile> GetFileAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File does not exist: " + path, path);
            }

            return Task.FromResult<IFile>(new FileSystemFile(path));
        }

        public Task<IList<IFile>> GetFilesAsync()
        {
            IList<IFile> files = Directory.GetFiles(Path).Select(f => (IFile)new FileSystemFile(f)).ToList();
            return Task.FromResult(files);
        }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            string path = Resolve(desiredName, option, Directory.Exists);
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new FileSystemFolder(path));
        }

        public Task<IFolder> GetFolderAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException("Directory does not exist: " + path);
            }

            return Task.FromResult<IFolder>(new FileSystemFolder(path));
        }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            var result = File.Exists(path) ? ExistenceCheckResult.FileExists
                       : Directory.Exists(path) ? ExistenceCheckResult.FolderExists
                       : ExistenceCheckResult.NotFound;
            return Task.FromResult(result);
        }

        /// <summary>
        /// Gives the path to create for the name, failing if it is taken and that is not allowed.
        /// </summary>
        string Resolve(string desiredName, CreationCollisionOption option, Func<string, bool> exists)
        {
            string path = System.IO.Path.Combine(Path, desiredName);
            if (option == CreationCollisionOption.FailIfExists && exists(path))
            {
                throw new IOException("Already exists: " + path);
            }

            return path;
        }
    }

    /// <summary>
    /// A file on disk.
    /// </summary>
    public class FileSystemFile : IFile
    {
        public FileSystemFile(string path)
        {
            Path = path;
        }

        public string Name
        {
            get { return System.IO.Path.GetFileName(Path); }
        }

        public string Path { get; }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            Stream stream = fileAccess == FileAccess.Read
                ? File.Open(Path, FileMode.Open, System.IO.FileAccess.Read, FileShare.Read)
                : File.Open(Path, FileMode.Open, System.IO.FileAccess.ReadWrite);
            return Task.FromResult(stream);
        }

        public Task DeleteAsync()
        {
            File.Delete(Path);
            return Task.CompletedTask;
        }
    }
}
