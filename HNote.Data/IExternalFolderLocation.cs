/*
 * Exposes a single read-only string property, the external folder path.
 */
namespace HNote.Data
{
    public interface IExternalFolderLocation
    {
        string ExternalFolder { get; }
        
    }
}
