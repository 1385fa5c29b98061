// Replaces the Acr.UserDialogs package (not served here): a device stand-in. The console is the
// phone's screen: dialogs and toasts print their text, and a confirmation reads the answer.
using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        /// <summary>
        /// Asks the question; true when the user answers y or yes.
        /// </summary>
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);

        IDisposable Alert(string message, string title = null, string okText = null);

        IProgressDialog Loading(string title = null);

        IDisposable Toast(ToastConfig config);
    }

    /// <summary>
    /// A busy indicator shown between Show and Hide.
    /// </summary>
    public interface IProgressDialog : IDisposable
    {
        void Show();
        void Hide();
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
        public TimeSpan Duration { get; set; }
        public ToastAction Action { get; set; }
    }

    /// <summary>
    /// The button a toast may carry; the console toast has none to press.
    /// </summary>
    public class ToastAction
    {
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new ConsoleUserDialogs();

        /// <summary>
        /// Writes to Console.Out and reads from Console.In as they are at each call, so a
        /// redirected console is followed.
        /// </summary>
        class ConsoleUserDialogs : IUserDialogs
        {
            public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
            {
                Console.WriteLine(title == null ? $"{message} (y/n)" : $"{title}: {message} (y/n)");
                string line = Console.In.ReadLine()?.Trim().ToLowerInvariant();
                return Task.FromResult(line == "y" || line == "yes");
            }

            public IDisposable Alert(string message, string title = null, string okText = null)
            {
                Console.WriteLine(title == null ? message : $"{title}: {message}");
                return Disposable.Empty;
            }

            public IProgressDialog Loading(string title = null)
            {
                return new ConsoleProgressDialog(title);
            }

            public IDisposable Toast(ToastConfig config)
            {
                Console.WriteLine(config.Message);
                return Disposable.Empty;
            }
        }

        class ConsoleProgressDialog : IProgressDialog
        {
            readonly string title;

            public ConsoleProgressDialog(string title)
            {
                this.title = title;
            }

            public void Show()
            {
                Console.WriteLine($"{title}...");
            }

            public void Hide()
            {
            }

            public void Dispose()
            {
            }
        }
    }
}
