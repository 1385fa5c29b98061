/*
 * Shows the licence page, and on acceptance fetches the user's details, records the acceptance and
 * opens UserDetailsPage.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using HNote.Data.Interfaces;

namespace HNote.Shared
{
    public class EulaViewModel : PageViewModel
    {
        private readonly IUserRepository userRepository;

        /// <summary>
        /// Read straight from the repository on each get; this class raises no change notification
        /// for it.
        /// </summary>
        public bool EulaAccepted { get { return userRepository.EulaAccepted; } }

        public EulaViewModel(
            INavigationService navigationService,
            IUserRepository userRepository)
            : base(navigationService)
        {

            if (userRepository == null)
            {
                throw new ArgumentNullException("userRepository");
            }

            this.userRepository = userRepository;

            Title = "Licence";
            ShowSettingsCog = false;
            ShowBackArrow = false;
        }

        private RelayCommand acceptEulaCommand;
        public RelayCommand AcceptEulaCommand
        {
            get
            {
                return acceptEulaCommand ?? (acceptEulaCommand = new RelayCommand(OnAcceptEula, () => true));
            }
        }

        private async void OnAcceptEula()
        {
            try
            {
                // The user details are fetched before the acceptance is recorded; if either call
                // throws, the exception is swallowed and no navigation happens.
                await userRepository.GetUserDetails();

                await userRepository.AcceptEula();

                NavigationService.NavigateTo("UserDetailsPage");
            }
            catch (Exception)
            {
                // The licence stays unaccepted and the page open, so the user can accept again.
            }
        }
    }
}
