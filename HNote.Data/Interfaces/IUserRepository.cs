using System.Threading.Tasks;
using HNote.Data.Models;

namespace HNote.Data.Interfaces
{
    public interface IUserRepository
    {
        /// <summary>
        /// True if the Eula has been accepted, false otherwise.
        /// </summary>
        bool EulaAccepted { get; }

        /// <summary>
        /// True if the user details have been saved, false otherwise.
        /// </summary>
        bool UserDetailsSaved { get; }

        /// <summary>
        /// Method to store the user model to local storage.
        /// </summary>
        Task StoreUserDetails(UserDetailsModel userDetailsModel);

        /// <summary>
        /// Method to retrieve the user model from local storage.
        /// </summary>
        Task<UserDetailsModel> GetUserDetails();

        /// <summary>
        /// Accept the EULA.
        /// </summary>
        /// <returns>The current user.</returns>
        Task<UserDetailsModel> AcceptEula();

        /// <summary>
        /// Accept the User Details.
        /// </summary>
        /// <returns>The current user.</returns>
        Task<UserDetailsModel> SaveUserDetails();

        /// <summary>
        /// Holds the in-memory profile that the flag setters change. It is persisted only by the
        /// Store and Save methods.
        /// </summary>
        UserDetailsModel UserDetails { get; set; }
    }
}
