/*
 * Builds plain-text report emails for five kinds of H-Note and hands them to the device email
 * messenger from the messaging plugin. Each public Send method follows the same path: it returns
 * false at once if the device cannot send email; otherwise it clears temporary files and builds
 * the body in a fixed order. The body holds the sender's stored user details, the note-specific
 * fields, the shared update, position and observation lines and a closing privacy line. It then
 * builds the message for a fixed recipient and subject, attaches photos when the device allows
 * attachments, and sends it. Every body line has the form "Label: value" followed by a newline,
 * and most optional values are skipped when null or empty.
 */
using System;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using HNote.Data;
using HNote.Data.Interfaces;
using HNote.Data.Models;
using HNote.Droid;
using Plugin.Messaging;

namespace HNote.Shared
{
    /// <summary>
    /// Keeps no per-email state: every body and builder is a local, so repeated sends each start
    /// from scratch.
    /// </summary>
    public class EmailClient : IEmailClient
    {
        private readonly IEmailTask emailMessenger;

        private readonly IUserRepository userRepository;

        private readonly IFileHandler fileHandler;

        public EmailClient(IUserRepository userRepository, IFileHandler fileHandler)
        {
            // The messenger is read from the plugin's static CrossMessaging.Current once, at
            // construction, instead of being passed in like the other two dependencies.
            emailMessenger = CrossMessaging.Current.EmailMessenger;
            this.userRepository = userRepository;
            this.fileHandler = fileHandler;
        }
        
        /// <summary>
        /// Returns true once the message has been passed to SendEmail. When CanSendEmail is false
        /// it returns false without deleting files, reading the repository or building anything.
        /// True says nothing more about delivery than that SendEmail was called.
        /// </summary>
        public async Task<bool> SendEmailChartHnote(ChartHNoteModel chartHNoteModel)
        {
            if (emailMessenger.CanSendEmail)
            {
                // Temp files are cleared before AddPhotosToEmail later moves this note's photos
                // through the same file handler.
                await fileHandler.DeleteTempFiles();               

                var emailBody = new StringBuilder();

                // User details always open the body and are read from the repository again on
                // every send.
                var userDetailsEmailBody = await UserDetailsMessage();
                emailBody.Append(userDetailsEmailBody);

                // Commas are stripped from Affects before the empty check, so a null Affects
                // throws here instead of being skipped as other fields are.
                emailBody.Append(IncludeIfNotEmpty("Chart Affected", chartHNoteModel.Affects.Replace(",", "")));
                emailBody.Append(IncludeIfNotEmpty("Edition", chartHNoteModel.Edition));

                var commonEmailBody = BaseDetailsMessage(chartHNoteModel);
                emailBody.Append(commonEmailBody);

                emailBody.Append(SourceBaseDetailsMessage(chartHNoteModel));

                // The recipient is fixed per note type: chart, publication and port notes share
                // one address, while ENC and marine notes each have their own.
                var completeEmailMessageBuilder = new EmailMessageBuilder().To("hnote-sdr@hydro-office.example")
                                                                           .Subject("H-Note Mobile App – Chart Information")
                                                                           .Body(emailBody.ToString());
             
                // Photos are added after the body text is complete, and Build runs only afterwards
                // so the attachments are part of the built message.
                completeEmailMessageBuilder = await AddPhotosToEmail(completeEmailMessageBuilder, chartHNoteModel);
                var completeEmailMessage = completeEmailMessageBuilder.Build();
                
                emailMessenger.SendEmail(completeEmailMessage);                

                return true;                
            }
            return false;           
        }

        /// <summary>
        /// Same flow as the chart note, except that Affects goes in unchanged, without comma
        /// removal, and there is no edition line.
        /// </summary>
        public async Task<bool> SendEmailEncHnote(EncHNoteModel encHNoteModel)
        {            
            if (emailMessenger.CanSendEmail)
            {
                await fileHandler.DeleteTempFiles();               

                var emailBody = new StringBuilder();

                var userDetailsEmailBody = await UserDetailsMessage();
                emailBody.Append(userDetailsEmailBody);

                emailBody.Append(IncludeIfNotEmpty("ENC Affected", encHNoteModel.Affects));

                var commonEmailBody = BaseDetailsMessage(encHNoteModel);
                emailBody.Append(commonEmailBody);

                emailBody.Append(SourceBaseDetailsMessage(encHNoteModel));

                var completeEmailMessageBuilder = new EmailMessageBuilder().To("hnote-cs@hydro-office.example")
                                                                           .Subject("H-Note Mobile App – ENC Information")
                                                                           .Body(emailBody.ToString());

                completeEmailMessageBuilder = await AddPhotosToEmail(completeEmailMessageBuilder, encHNoteModel);
                var completeEmailMessage = completeEmailMessageBuilder.Build();
                
                emailMessenger.SendEmail(completeEmailMessage);

                return true;                
            }
            return false;            
        }

        /// <summary>
        /// Same flow, with the affected publication and page number written before the shared
        /// details.
        /// </summary>
        public async Task<bool> SendEmailPublicationHnote(PublicationHNoteModel publicationHNoteModel)
        {            
            if (emailMessenger.CanSendEmail)
            {
                await fileHandler.DeleteTempFiles();
              
                var emailBody = new StringBuilder();

                var userDetailsEmailBody = await UserDetailsMessage();
                emailBody.Append(userDetailsEmailBody);

                emailBody.Append(IncludeIfNotEmpty("Publication Affected", publicationHNoteModel.Affects));
                emailBody.Append(IncludeIfNotEmpty("Page Affected", publicationHNoteModel.PageNumber));

                var commonEmailBody = BaseDetailsMessage(publicationHNoteModel);
                emailBody.Append(commonEmailBody);

                emailBody.Append(SourceBaseDetailsMessage(publicationHNoteModel));

                var completeEmailMessageBuilder = new EmailMessageBuilder().To("hnote-sdr@hydro-office.example")
                                                                           .Subject("H-Note Mobile App – Publication Information")
                                                                           .Body(emailBody.ToString());

                completeEmailMessageBuilder = await AddPhotosToEmail(completeEmailMessageBuilder, publicationHNoteModel);
                var completeEmailMessage = completeEmailMessageBuilder.Build();
                
                emailMessenger.SendEmail(completeEmailMessage);

                return true;                
            }
            return false;            
        }

        /// <summary>
        /// Same flow, but the port facility fields are written after the shared update, position
        /// and observation lines, whereas the other note types put their own fields before them.
        /// </summary>
        public async Task<bool> SendEmailPortInformationHnote(PortInformationHNoteModel portInformationHNoteModel)
        {
            if (emailMessenger.CanSendEmail)
            {
                await fileHandler.DeleteTempFiles();             

                var emailBody = new StringBuilder();

                var userDetailsEmailBody = await UserDetailsMessage();
                emailBody.Append(userDetailsEmailBody);

                if (!String.IsNullOrEmpty(portInformationHNoteModel.Affects))
                {
                    // Written inline with the same "Label: value" layout that IncludeIfNotEmpty
                    // produces.
                    emailBody.Append($"Port Name: {portInformationHNoteModel.Affects}\n");
                }
                if (!String.IsNullOrEmpty(portInformationHNoteModel.Country))
                {
                    emailBody.Append($"Country Name: {portInformationHNoteModel.Country}\n");
                }

                var commonEmailBody = BaseDetailsMessage(portInformationHNoteModel);
                emailBody.Append(commonEmailBody);

                emailBody.Append(IncludeIfNotEmpty("Anchorages", portInformationHNoteModel.Anchorages));
                emailBody.Append(IncludeIfNotEmpty("Pilotage", portInformationHNoteModel.Pilotage));
                emailBody.Append(IncludeIfNotEmpty("Directions", portInformationHNoteModel.Directions));
                emailBody.Append(IncludeIfNotEmpty("Tug", portInformationHNoteModel.Tug));
                emailBody.Append(IncludeIfNotEmpty("Wharves", portInformationHNoteModel.Wharves));
                emailBody.Append(IncludeIfNotEmpty("Cargo Handling", portInformationHNoteModel.CargoHandling));
                emailBody.Append(IncludeIfNotEmpty("Repair and Rescue", portInformationHNoteModel.RepairAndRescue));
                emailBody.Append(IncludeIfNotEmpty("Supply", portInformationHNoteModel.Supply));
                emailBody.Append(IncludeIfNotEmpty("Services", portInformationHNoteModel.Services));
                emailBody.Append(IncludeIfNotEmpty("Communication", portInformationHNoteModel.Communications));
                emailBody.Append(IncludeIfNotEmpty("Port Authority", portInformationHNoteModel.PortAuthority));
                emailBody.Append(IncludeIfNotEmpty("View", portInformationHNoteModel.View));

                emailBody.Append(SourceBaseDetailsMessage(portInformationHNoteModel));

                var completeEmailMessageBuilder = new EmailMessageBuilder().To("hnote-sdr@hydro-office.example")
                                                                           .Subject("H-Note Mobile App – Port Information")
                                                                           .Body(emailBody.ToString());

                completeEmailMessageBuilder = await AddPhotosToEmail(completeEmailMessageBuilder, portInformationHNoteModel);
                var completeEmailMessage = completeEmailMessageBuilder.Build();

                emailMessenger.SendEmail(completeEmailMessage);

                return true;
            }
            return false;           
        }

        /// <summary>
        /// Same flow, with sighting fields, a local sighting time and the monitoring method written
        /// before the shared details.
        /// </summary>
        public async Task<bool> SendEmailMarineInformationHnote(MarineInformationHNoteModel marineInformationHNoteModel)
        {
            if (emailMessenger.CanSendEmail)
            {
                await fileHandler.DeleteTempFiles();               

                var emailBody = new StringBuilder();

                var userDetailsEmailBody = await UserDetailsMessage();
                emailBody.Append(userDetailsEmailBody);

                emailBody.Append(IncludeIfNotEmpty("Marine Type", marineInformationHNoteModel.Reporting));
                emailBody.Append(IncludeIfNotEmpty("Marine subtype", marineInformationHNoteModel.Affects)); 
                emailBody.Append(IncludeIfNotEmpty("Confidence Indicator", marineInformationHNoteModel.ConfidenceIndicator));
                emailBody.Append(IncludeIfNotEmpty("Number sighted", marineInformationHNoteModel.NumberObserved));
                emailBody.Append(IncludeIfNotEmpty("Length", marineInformationHNoteModel.Length));
                emailBody.Append(IncludeIfNotEmpty("Behaviour", marineInformationHNoteModel.Behaviour));

                // add date and time of sighting to email in local time
                TimeSpan utcOffset = marineInformationHNoteModel.UtcOffset;
                // The stored timestamp is shifted by the offset to give local time, e.g. 14:05
                // with an offset of +2:00 gives 16:05.
                DateTime localDateTime = marineInformationHNoteModel.SightingTimestamp.Add(utcOffset);
                var dateOfSighting = localDateTime.ToString("dd/MM/yyyy");
                // The format "+#;-#;0" prints 5 as "+5", -3 as "-3" and 0 as "0". Minutes are made
                // positive and padded to two digits, so +5:30 becomes "+5:30" and -3:30 (Hours -3,
                // Minutes -30) becomes "-3:30".
                var formattedOffset = string.Format("{0}:{1}", utcOffset.Hours.ToString("+#;-#;0"), Math.Abs(utcOffset.Minutes).ToString("D2"));
                var timeOfSighting = string.Format("{0} UTC {1}", localDateTime.ToString("HH:mm"), formattedOffset); 
                var timeAndDateOfSighting = string.Format("{0}, {1}", dateOfSighting, timeOfSighting);
                // This string is never empty, so the Time sighted line always appears: the date as
                // day/month/year, then for example "16:05 UTC +2:00".
                emailBody.Append(IncludeIfNotEmpty("Time sighted", timeAndDateOfSighting));

                // A monitoring line is always written: Visual when VisualMonitoring is true,
                // Acoustic otherwise.
                if (marineInformationHNoteModel.VisualMonitoring)
                {
                    emailBody.Append("Monitoring: Visual\n");
                }
                else
                {
                    emailBody.Append("Monitoring: Acoustic\n");
                }
                emailBody.Append(IncludeIfNotEmpty("Meteo", marineInformationHNoteModel.Meteorological));
                emailBody.Append(IncludeIfNotEmpty("Range", marineInformationHNoteModel.RangeFromVessel));
                emailBody.Append(IncludeIfNotEmpty("Bearing", marineInformationHNoteModel.BearingFromVessel));

                var commonEmailBody = BaseDetailsMessage(marineInformationHNoteModel);
                emailBody.Append(commonEmailBody);

                emailBody.Append(SourceBaseDetailsMessage(marineInformationHNoteModel));
                
                var completeEmailMessageBuilder = new EmailMessageBuilder().To("hnote-marine@hydro-office.example")
                                                                           .Subject("H-Note Mobile App – Marine Information")
                                                                           .Body(emailBody.ToString());

                completeEmailMessageBuilder = await AddPhotosToEmail(completeEmailMessageBuilder, marineInformationHNoteModel);
                var completeEmailMessage = completeEmailMessageBuilder.Build();

                emailMessenger.SendEmail(completeEmailMessage);               

                return true;
            }
            return false;           
        }

        /// <summary>
        /// Returns the same builder it was given. When the device cannot send attachments, the
        /// photos are left out and the email still goes without them.
        /// </summary>
        private async Task<EmailMessageBuilder> AddPhotosToEmail(EmailMessageBuilder email, HNoteModel hnoteModel)
        {           
            // only add photos to email if the client can send attachments
            if (emailMessenger.CanSendEmailAttachments)
            {
                Console.WriteLine($"Number of photos: {hnoteModel.Photos.Count}");
                foreach (var photo in hnoteModel.Photos)
                {
                    // Each stored location is resolved to a local path and moved to external
                    // storage. The path returned by the move, not the original, is attached. Moves
                    // are awaited one at a time, in list order.
                    var filePath = await fileHandler.MoveFileFromAppToExternalStorage(FileAccessHelper.GetLocalFilePath(photo.FileLocation));
                    email.WithAttachment(filePath);                    
                }                
            }
            return email;                                          
        }

        /// <summary>
        /// Builds the sender block from the stored user details, one line per non-empty field in a
        /// fixed order, so a user with no details saved contributes nothing to the body.
        /// </summary>
        private async Task<string> UserDetailsMessage()
        {            
            UserDetailsModel userDetails = await userRepository.GetUserDetails(); 
                      
            var userDetailsEmailBody = new StringBuilder();
            userDetailsEmailBody.Append(IncludeIfNotEmpty("Person Name", userDetails.Name));
            userDetailsEmailBody.Append(IncludeIfNotEmpty("Email Address", userDetails.Email));
            userDetailsEmailBody.Append(IncludeIfNotEmpty("Company Name", userDetails.Company));
            userDetailsEmailBody.Append(IncludeIfNotEmpty("Home Country", userDetails.HomeCountry));
            userDetailsEmailBody.Append(IncludeIfNotEmpty("Occupation", userDetails.Occupation));
            userDetailsEmailBody.Append(IncludeIfNotEmpty("Vessel", userDetails.VesselName));
            userDetailsEmailBody.Append(IncludeIfNotEmpty("IMO Number", userDetails.ImoNumber));

            return userDetailsEmailBody.ToString();
        }      

        /// <summary>
        /// Builds the lines every note type shares; each line appears only when all of its parts
        /// are present.
        /// </summary>
        private string BaseDetailsMessage(HNoteModel hnoteModel)
        {
            var emailBody = new StringBuilder();

            // The update line needs both week and year, e.g. week "12" and year "2020" give "Last
            // updated: Week 12, 2020".
            if (!String.IsNullOrEmpty(hnoteModel.NmWeek) && !String.IsNullOrEmpty(hnoteModel.NmYear))
            {
                emailBody.Append($"Last updated: Week {hnoteModel.NmWeek}, {hnoteModel.NmYear}\n");
            }            
            // All six degree, minute and decimal parts must be non-empty or both position lines
            // are dropped. The direction fields are not checked and print as they are.
            if (!String.IsNullOrEmpty(hnoteModel.LatDecimal) && !String.IsNullOrEmpty(hnoteModel.LatDegrees) && !String.IsNullOrEmpty(hnoteModel.LatMinutes) && !String.IsNullOrEmpty(hnoteModel.LongDecimal) && !String.IsNullOrEmpty(hnoteModel.LongDegrees) && !String.IsNullOrEmpty(hnoteModel.LongMinutes))
            {
                // Longitude is written before latitude; direction "W", degrees "5", minutes "30"
                // and decimal "25" give "Object Longitude: W 5 Deg 30 mins 25".
                emailBody.Append($"Object Longitude: {hnoteModel.LongDirection} {hnoteModel.LongDegrees} Deg {hnoteModel.LongMinutes} mins {hnoteModel.LongDecimal}\n");
                emailBody.Append($"Object Latitude: {hnoteModel.LatDirection} {hnoteModel.LatDegrees} Deg {hnoteModel.LatMinutes} mins {hnoteModel.LatDecimal}\n");
            }            
            if (!string.IsNullOrEmpty(hnoteModel.Observation))
            {
                emailBody.Append($"Observation: {hnoteModel.Observation}\n");
            }            

            return emailBody.ToString();
        }      

        /// <summary>
        /// Always returns exactly one line, so every body ends with the sender's choice about being
        /// named as source.
        /// </summary>
        private string SourceBaseDetailsMessage(HNoteModel hnoteModel)
        {
            if (hnoteModel.NamedSource)
            {
                return "UserPrivacy: I am willing to be named as source of this information.\n";                
            }

            return "UserPrivacy: I am NOT willing to be named as source of this information.\n";            
        }

        /// <summary>
        /// Null and empty data both give an empty string, so the label is dropped too.
        /// Whitespace-only data still counts as present. For example ("Edition", "3") gives
        /// "Edition: 3\n".
        /// </summary>
        private string IncludeIfNotEmpty(string title, string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                return $"{title}: {data}\n";                
            }
            return "";
        }
    }
}
