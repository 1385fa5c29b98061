/*
 * Represents one photo file, recording its size when constructed. Its click and delete commands
 * publish messages carrying the path through the default Messenger until Dispose sets a flag,
 * after which both commands do nothing.
 */
using System.IO;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace HNote.Shared
{
    public class PhotoDetailEntry
    {
        private bool disposed;
        private RelayCommand imageClickCommand;
        private RelayCommand deleteCommand;
        
        public PhotoDetailEntry(string imageViewLocation)
        {
            ImageViewLocation = imageViewLocation;
            // Size is read once, and is 0 for a missing file; changing ImageViewLocation later
            // does not update it.
            filesize = File.Exists(imageViewLocation) ? new FileInfo(imageViewLocation).Length : 0;
        }

        public string ImageViewLocation { get; set; }

        public long filesize { get; set; }

        public RelayCommand ImageClickCommand
        {
            get { return imageClickCommand ?? (imageClickCommand = new RelayCommand(OnImageClick, () => true)); }
        }

        public RelayCommand DeleteCommand
        {
            get { return deleteCommand ?? (deleteCommand = new RelayCommand(OnDelete, () => true)); }
        }

        private void OnImageClick()
        {
            if(!disposed)
            {
                var msg = new ShowPhotoPubSub { PhotoLocation = ImageViewLocation };
                // Any subscriber to ShowPhotoPubSub on the default Messenger receives the path;
                // the entry itself does not open anything.
                Messenger.Default.Send(msg);
            }
        }

        private void OnDelete()
        {
            if (!disposed)
            {
                var msg = new DeletePhotoPubSub { PhotoLocation = ImageViewLocation };
                Messenger.Default.Send(msg);
            }
        }

        /// <summary>
        /// Only sets the flag; the commands still exist but become no-ops.
        /// </summary>
        public void Dispose()
        {
            disposed = true;
        }
    }
}
