/*
 * Picks the launch page from stored user state: once GetUserDetails has loaded it, the EULA flag
 * and the saved-details flag choose the page key.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using HNote.Data.Interfaces;

namespace HNote.Shared
{
    public class CustomAppStart
    {
        public async void Start(INavigationService navigationService)
        {
            var userRepository = SimpleIoc.Default.GetInstance<IUserRepository>();
            await userRepository.GetUserDetails();
            // An unaccepted EULA outranks missing details, so the EULA page comes first.
            if (userRepository.EulaAccepted && userRepository.UserDetailsSaved)
            {
                navigationService.NavigateTo("SpringBoardPage");
            }
            else if (!userRepository.EulaAccepted)
            {
                navigationService.NavigateTo("EulaPage");
            }
            else if (!userRepository.UserDetailsSaved)
            {
                navigationService.NavigateTo("UserDetailsPage");
            }
        }
    }
}
