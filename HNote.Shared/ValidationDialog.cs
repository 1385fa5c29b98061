/*
 * Shows validation messages as toasts through the injected dialogs service.
 */
namespace HNote.Shared
{
    using System;
    using Acr.UserDialogs;

    public class ValidationDialog : IValidationDialog
    {
        private readonly IUserDialogs dialogs;

        public ValidationDialog(IUserDialogs dialogs)
        {
            // Rejecting null here keeps Toast from failing later.
            if (dialogs == null)
                throw new ArgumentNullException("dialogs");

            this.dialogs = dialogs;
        }

        public IDisposable Toast(string title, string message)
        {
            // Title and message are joined by a newline into one toast text that shows for four
            // seconds. The handle from the dialogs service is returned to the caller.
            var toastMessage = title + Environment.NewLine + message;
            var config = new ToastConfig(toastMessage)
            {

                Duration = TimeSpan.FromSeconds(4),
                Action = new ToastAction(),                            
            };
            return dialogs.Toast(config);           
        }
    }
}
