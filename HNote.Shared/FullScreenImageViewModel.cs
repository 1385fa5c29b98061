/*
 * View model for a full-screen image page; it only passes navigation to PageViewModel.
 */
using GalaSoft.MvvmLight.Views;

namespace HNote.Shared
{
    public class FullScreenImageViewModel : PageViewModel
    {      
        public FullScreenImageViewModel(INavigationService navigationService)
            : base(navigationService)
        {          
        }
    }
}
