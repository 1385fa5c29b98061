/*
 * Keeps the app user's profile as one object in Akavache's local-machine cache, with an in-memory
 * copy in a field. GetUserDetails, or the UserDetails setter, must fill that field before the EULA
 * and saved-details members are used, since they dereference it. AcceptEula and SaveUserDetails
 * set one flag on the in-memory copy, store it, then reload it through GetUserDetails.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Akavache;
using PCLStorage;

using HNote.Data.Interfaces;
using HNote.Data.Models;
using System.Reactive.Linq;

namespace HNote.Data.Repositories
{
    public class UserRepository : IUserRepository
    {
        const string UserDetailsKey = "userdetails";

        UserDetailsModel userDetailsModel;

        public UserRepository()
        {
            // Akavache needs ApplicationName set before the cache is first used.
            BlobCache.ApplicationName = "H-Note";
        }

        public async Task StoreUserDetails(UserDetailsModel userDetailsModel)
        {
            await BlobCache.LocalMachine.InsertObject(UserDetailsKey, userDetailsModel);
        }

        /// <summary>
        /// On first run the key is missing, so a default profile is created, stored and returned.
        /// Errors other than a missing key fail the task.
        /// </summary>
        public Task<UserDetailsModel> GetUserDetails()
        {
            // The OnlyOnFaulted continuation copies the inner exceptions of any other failure onto
            // the source, so awaiting the result rethrows the original exception.
            var userDetailsTcs = new TaskCompletionSource<UserDetailsModel>();
            Task.Run(async () =>
            {
                try
                {
                    // Awaiting the observable takes its single value; a missing key surfaces as
                    // KeyNotFoundException.
                    userDetailsModel = await BlobCache.LocalMachine.GetObject<UserDetailsModel>(UserDetailsKey);

                    userDetailsTcs.TrySetResult(userDetailsModel);

                }
                catch (KeyNotFoundException)
                {
                    userDetailsModel = new UserDetailsModel();
                    await StoreUserDetails(userDetailsModel);

                    userDetailsTcs.TrySetResult(userDetailsModel);

                }

            }).ContinueWith(task => userDetailsTcs.TrySetException(task.Exception.InnerExceptions), TaskContinuationOptions.OnlyOnFaulted);

            return userDetailsTcs.Task;
        }

        /// <summary>
        /// The final read replaces the field with the stored copy.
        /// </summary>
        public async Task<UserDetailsModel> AcceptEula()
        {
            EulaAccepted = true;
            await StoreUserDetails(userDetailsModel);
            return await GetUserDetails();
        }

        public async Task<UserDetailsModel> SaveUserDetails()
        {
            UserDetailsSaved = true;
            await StoreUserDetails(userDetailsModel);
            return await GetUserDetails();
        }

        public bool EulaAccepted
        {
            get
            {
                return userDetailsModel.EulaAccepted;
            }
            private set
            {
                userDetailsModel.EulaAccepted = value;
            }
        }

        public bool UserDetailsSaved
        {
            get
            {
                return userDetailsModel.UserDetailsSaved;
            }
            private set
            {
                userDetailsModel.UserDetailsSaved = value;
            }
        }

        /// <summary>
        /// Setting this stores nothing; the next AcceptEula or SaveUserDetails call stores
        /// whichever object is here.
        /// </summary>
        public UserDetailsModel UserDetails
        {
            get { return userDetailsModel; }
            set { userDetailsModel = value; }
        }
    }
}
