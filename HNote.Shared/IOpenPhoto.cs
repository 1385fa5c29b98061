using GalaSoft.MvvmLight.Command;

namespace HNote.Shared
{
    /// <summary>
    /// A note page whose photos open on the photos page.
    /// </summary>
    public interface IOpenPhoto
    {
        RelayCommand OpenPhotoCommand { get; }
    }
}
