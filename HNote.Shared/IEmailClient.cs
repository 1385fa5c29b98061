using System.Threading.Tasks;
using HNote.Data.Models;

namespace HNote.Shared
{
    /// <summary>
    /// Sends a note by e-mail through the phone's mail app; each answers false when no mail app
    /// can send.
    /// </summary>
    public interface IEmailClient
    {
        Task<bool> SendEmailChartHnote(ChartHNoteModel chartHNoteModel);
        Task<bool> SendEmailEncHnote(EncHNoteModel encHNoteModel);
        Task<bool> SendEmailPublicationHnote(PublicationHNoteModel publicationHNoteModel);
        Task<bool> SendEmailPortInformationHnote(PortInformationHNoteModel portInformationHNoteModel);
        Task<bool> SendEmailMarineInformationHnote(MarineInformationHNoteModel marineInformationHNoteModel);
    }
}
