// Replaces the Xam.Plugins.Messaging package (not served here): a device stand-in for the phone's
// mail app. It can send only while the setting HNOTE_OUTBOX names a folder; each message sent
// becomes a text file there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Plugin.Messaging
{
    public interface IEmailMessage
    {
        List<string> Recipients { get; }
        string Subject { get; }
        string Message { get; }
        List<string> Attachments { get; }
    }

    public interface IEmailTask
    {
        bool CanSendEmail { get; }
        bool CanSendEmailAttachments { get; }
        void SendEmail(IEmailMessage email);
    }

    public interface IMessaging
    {
        IEmailTask EmailMessenger { get; }
    }

    public static class CrossMessaging
    {
        public static IMessaging Current { get; } = new OutboxMessaging();

        class OutboxMessaging : IMessaging
        {
            public IEmailTask EmailMessenger { get; } = new OutboxEmailTask();
        }

        /// <summary>
        /// Reads HNOTE_OUTBOX at each call.
        /// </summary>
        class OutboxEmailTask : IEmailTask
        {
            public bool CanSendEmail
            {
                get { return Directory.Exists(Environment.GetEnvironmentVariable("HNOTE_OUTBOX") ?? ""); }
            }

            public bool CanSendEmailAttachments
            {
                get { return CanSendEmail; }
            }

            /// <summary>
            /// Writes To, Subject and Attachment lines, a blank line and the body.
            /// </summary>
            public void SendEmail(IEmailMessage email)
            {
                var text = new StringBuilder();
                text.Append($"To: {string.Join(", ", email.Recipients)}\n");
                text.Append($"Subject: {email.Subject}\n");
                foreach (var attachment in email.Attachments)
                {
                    // Only the attachment's path is written; the file itself is not copied,
                    // whereas the mail app attaches the file's contents to the message.
                    text.Append($"Attachment: {attachment}\n");
                }

                text.Append('\n').Append(email.Message);
                string name = $"{DateTime.UtcNow:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}.txt";
                File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("HNOTE_OUTBOX"), name), text.ToString());
            }
        }
    }

    public class EmailMessageBuilder
    {
        readonly EmailMessage message = new EmailMessage();

        public EmailMessageBuilder To(string to)
        {
            message.Recipients.Add(to);
            return this;
        }

        public EmailMessageBuilder Subject(string subject)
        {
            message.Subject = subject;
            return this;
        }

        public EmailMessageBuilder Body(string body)
        {
            message.Message = body;
            return this;
        }

        public EmailMessageBuilder WithAttachment(string filePath)
        {
            message.Attachments.Add(filePath);
            return this;
        }

        public IEmailMessage Build()
        {
            return message;
        }

        class EmailMessage : IEmailMessage
        {
            public List<string> Recipients { get; } = new List<string>();
            public string Subject { get; set; }
            public string Message { get; set; }
            public List<string> Attachments { get; } = new List<string>();
        }
    }
}
