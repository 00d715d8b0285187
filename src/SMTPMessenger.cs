/*
 * Sends the data model's letter as an HTML email over SMTP with SSL, after checking the account
 * against Google Contacts. CreateInstance authenticates and caches the contacts' addresses.
 * Initialize builds a MailMessage with file attachments, a plain-text view derived from the HTML
 * and an HTML view with inline images. SendMail fills in sender, recipients and subject, then
 * hands DoWorkSendMail to the application's progress bar, which tries Port1 and retries on Port2
 * after an SmtpException. Errors travel through lastErrorMessage, whose value "No error" is the
 * success sentinel SendMail checks.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Net.Mime;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Google.GData.Extensions;

using Cyrofen.GoldenGate.PluginCommon;
using Cyrofen.GoldenGate.SharedUI;

namespace Cyrofen.GoldenGate.Share.Email
{
    public class SMTPMessenger:IMessenger
    {
        /// <summary>
        /// Port tried first by DoWorkSendMail; Port2 is the retry after an SmtpException. Both
        /// default to 25, so unless one is changed the retry uses the same port.
        /// </summary>
        private Int32 port1 = 25;
        public Int32 Port1
        {
            get { return port1;}
            set { port1 = value;}
        }
        private Int32 port2 = 25;
        public Int32 Port2
        {
            get { return port2;}
            set { port2 = value;}
        }
        /// <summary>
        /// Must be set before SendMail, which refuses to run while it is empty.
        /// </summary>
        private String smtpHost = String.Empty;
        public String SMTPHost
        {
            get { return smtpHost; }
            set { smtpHost = value; }
        }
        /// <summary>
        /// Set by CancelSendProcedure and read by DoWorkSendMail when Send throws, to tell a
        /// cancelled send from a port failure.
        /// </summary>
        private Boolean IsUserInterruptSending = false;
        private Model dataModel;
        private MailMessage mailMessage;
        private SmtpClient smtpClient;
        private IProgressBar progressBar;
        /// <summary>
        /// Filled by Authenticate with the lowercase, de-duplicated addresses of the account's
        /// contacts; stays null if Authenticate fails.
        /// </summary>
        private String[] contactsMailAddress;
        public String[] ContactsMailAddress
        {
            get {  return this.contactsMailAddress;}
        }
        private String lastErrorMessage = "No error";
        public String LastErrorMessage
        {
            get 
            {
                // Reading resets the stored message to "No error", so each failure can be read
                // once.
                String returnValue = lastErrorMessage;
                lastErrorMessage = "No error";
                return returnValue;
            }
        }

        public SMTPMessenger(Model data)
        {
            dataModel = data;

            // ServicePointManager is process-wide, so this callback governs certificate checks for
            // every later TLS connection in the process, not just this messenger's SMTP session.
            ServicePointManager.ServerCertificateValidationCallback =
                new RemoteCertificateValidationCallback(RemoteServerCertificateValidationCallback);
        }

        public static bool RemoteServerCertificateValidationCallback(object sender,
                                                                           X509Certificate certificate,
                                                                           X509Chain chain,
                                                                           SslPolicyErrors sslPolicyErrors)
        {
            // A certificate is accepted only when the platform found no policy errors; any error
            // fails the SSL handshake.
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            return false;
        }

        public Boolean CreateInstance()
        {
            try
            {
                // Authenticate codes map to messages: 1 becomes IncorrectTimeZone, any other
                // nonzero value IncorrectLoginInformation. It runs against the account as stored,
                // before SendMail trims it and appends the mail domain.
                Int32 result = this.Authenticate();
                if (result == 1)
                {
                    throw new Exception(ResourceLoader.LoadString("IncorrectTimeZone"));
                }
                else if (result != 0)
                {
                    throw new Exception(ResourceLoader.LoadString("IncorrectLoginInformation"));
                }
                return true;
            }
            catch (Exception e)
            {
                lastErrorMessage = e.Message;
                return false;
            }
            
        }
        public Boolean Initialize()
        {
            // A fresh message per Initialize; SendMail disposes it and sets the field to null at
            // the end, so Initialize must run again before another SendMail.
            this.mailMessage = new MailMessage();

            //attachment
            IList<MailItem> attachmentList = dataModel.AttachmentList;
            Attachment attachment;
            foreach(MailItem data in attachmentList)
            {
                // An empty LocalPath ends the loop, so any items after it are not attached.
                if(data.LocalPath == String.Empty)
                {
                    break;
                }
                attachment = new Attachment(data.LocalPath);
                mailMessage.Attachments.Add(attachment);
            }

            //embed image
            IList<MailItem> fileInventory = dataModel.EmbedList;
            // Adds the plain and HTML alternate views, with the EmbedList images linked into the
            // HTML view.
            this.EmbedImageToEditor(fileInventory);
            fileInventory = null;
            return true;
        }

        public Boolean SendMail(Object parameter)
        {
            // Without a host nothing is sent and lastErrorMessage is left as it was, so the caller
            // gets false with whatever message was stored before.
            if (this.smtpHost == String.Empty)
            {
                TraceEx.WriteLine("SMTP host hasn't been set before using in the SMTPMessenger.", ResourceLoader.LoadString("ProjectTitle"));
                return false;
            }

            progressBar = ExternalService.GetInstance().ApplicationService.ProgressBar;
            
           // Reset so that the check after the worker reflects only this send.
           lastErrorMessage =  "No error";
            dataModel.Account = dataModel.Account.Trim();
            dataModel.Password = dataModel.Password.Trim();
            if (!dataModel.Account.ToLower().EndsWith("@gmail.com"))
            {
                dataModel.Account += "@gmail.com";
            }
            try
            {
                MailAddress addressFrom =
                        new MailAddress(dataModel.Account);
                this.mailMessage.From = addressFrom;

                List<String> toAddress = new List<String>();
                foreach (String item in dataModel.ToList)
                {
                    if (item.Trim().Length != 0 && !toAddress.Contains(item))
                    {
                        MailAddress eachToAddress =
                            new MailAddress(item);
                        mailMessage.To.Add(eachToAddress);
                        toAddress.Add(item);
                    }
                }

                mailMessage.Subject = dataModel.Subject;
                mailMessage.Body = dataModel.LetterHTML;
                mailMessage.IsBodyHtml = true;

                // More than 100 recipients or a subject over 500 characters aborts before any
                // connection is made.
                if(!IsWithinLimitation(mailMessage.To,mailMessage.Subject,mailMessage.Body))
                {
                    throw new Exception(ResourceLoader.LoadString("OverMailRestriction"));
                }

                progressBar.Title = ResourceLoader.LoadString("SendingTitle");
                progressBar.IsIndeterminate = true;
                progressBar.IsCancellingEnabled = true;
                // Subscribed before the worker starts so a cancel click during the send reaches
                // CancelSendProcedure; it is removed again below.
                progressBar.CancelClick += CancelSendProcedure;
                // DoWorkSendMail reads mailMessage, smtpHost, the ports and the dataModel
                // credentials, so all of them are set up above before it runs.
                progressBar.RunWorkerThread(ResourceLoader.LoadString("SendingTitle"), DoWorkSendMail);

            }
            catch (InvalidOperationException ioe)
            {
                // Both catch blocks only record the message; the cleanup below runs either way.
                lastErrorMessage = ioe.Message;
            }
            catch (Exception e)
            {
                lastErrorMessage = e.Message;
            }
            // Disposing the message also releases its attachments and views, on every path.
            mailMessage.Dispose();
            mailMessage = null;
            progressBar.IsIndeterminate = false;
            progressBar.IsCancellingEnabled = true;
            progressBar.CancelClick -= CancelSendProcedure;
            progressBar = null;
            smtpClient = null;
            // Success is judged by the sentinel string, whether the error came from this method or
            // from DoWorkSendMail.
            if (lastErrorMessage != "No error")
            {
                return false;
            }
            // The model is dropped only on success, so after a failure the caller can re-run
            // Initialize and SendMail with the same data.
            dataModel = null;
            return true;
        }

        public void DoWorkSendMail(Object sender, DoWorkEventArgs e)
        {
            // sender must be the BackgroundWorker running this method, since all progress is
            // reported through it.
            BackgroundWorker worker = sender as BackgroundWorker;
            // Cleared at the start so a cancel from an earlier send does not mark this one as
            // interrupted.
            IsUserInterruptSending = false;
            try
            {
                // The client is kept in the field so CancelSendProcedure can reach it while the
                // send is in progress.
                this.smtpClient = new SmtpClient(smtpHost, this.port1);
                smtpClient.Credentials = new NetworkCredential(dataModel.Account,dataModel.Password);
                smtpClient.EnableSsl = true;
                // Timeout is in milliseconds: 700000 ms is 700 seconds, about 11 minutes 40
                // seconds.
                smtpClient.Timeout = 700000;
                worker.ReportProgress(0, ResourceLoader.LoadString("SendTitle"));
                // Send is synchronous: this worker thread blocks until the server accepts the
                // message or an exception is thrown.
                this.smtpClient.Send(mailMessage);
            }
            catch (ArgumentNullException ane)
            {
                // These three exception kinds are recorded as they are and end the worker with a
                // 100 progress report, with no retry on Port2.
                this.lastErrorMessage = ane.Message;
                worker.ReportProgress(100);

            }
            catch (ArgumentOutOfRangeException aore)
            {
                this.lastErrorMessage = aore.Message;
                worker.ReportProgress(100);
            }
            catch (InvalidOperationException ioe)
            {
                this.lastErrorMessage = ioe.Message;
                worker.ReportProgress(100);
            }
            catch (SmtpException se)
            {
                String errorMessages = String.Empty;
                Exception innerException = se;
                // Joins the message of the exception and every inner exception, outermost first,
                // into one line for the trace log.
                do
                {
                    errorMessages += innerException.Message;
                    innerException = innerException.InnerException;
                } while (innerException != null);
                TraceEx.WriteLine(errorMessages, ResourceLoader.LoadString("ProjectTitle"));
                // After a cancel click the failure counts as a user interruption and the Port2
                // retry is skipped.
                if (this.IsUserInterruptSending)
                {
                    this.lastErrorMessage = ResourceLoader.LoadString("UserInterruptsProcedure");
                    worker.ReportProgress(100);
                    return;
                }
                
                try
                {
                    
                    // Same client, credentials and message; only the port changes.
                    this.smtpClient.Port = this.port2;
                    this.smtpClient.Send(mailMessage);
                }
                catch (SmtpException smtpException)
                {
                    String smtpExceptionMessage = String.Empty;
                    Exception innerInnerException =smtpException;

                    do
                    {
                        smtpExceptionMessage += innerInnerException.Message;
                        innerInnerException = innerInnerException.InnerException;
                    } while (innerInnerException != null);
                    TraceEx.WriteLine(smtpExceptionMessage, ResourceLoader.LoadString("ProjectTitle"));
                    // The flag is checked again because the user may cancel during the retry.
                    if (!this.IsUserInterruptSending)
                    {
                        this.lastErrorMessage = ResourceLoader.LoadString("TwoPortsUnavailable");

                    }
                    else
                    {
                        this.lastErrorMessage = ResourceLoader.LoadString("UserInterruptsProcedure");
                        
                    }                    
                }
                finally
                {
                    // Reported whether the retry succeeded or failed.
                    worker.ReportProgress(100);
                }
                return;

            }
            
        }

        void CancelSendProcedure(Object sender, EventArgs e)
        {
            // The flag is set before cancelling, so if Send then throws an SmtpException,
            // DoWorkSendMail reports an interruption rather than unavailable ports; smtpClient
            // must already have been created by DoWorkSendMail.
            this.IsUserInterruptSending = true;
            this.smtpClient.SendAsyncCancel();
        }


        /// <summary>
        /// Converts the HTML letter to plain text through a fixed sequence of replacements; if any
        /// step throws, the message is traced and the untouched HTML is returned.
        /// </summary>
        private String StripHTML(String source)
        {
            try
            {
                String result;

                // Source line breaks and tabs carry no meaning in HTML, so they are flattened
                // first; only tags produce breaks in the output.
                result = source.Replace("\r", " ");
                result = result.Replace("\n", " ");
                result = result.Replace("\t", string.Empty);

                result = Regex.Replace(result, @"( )+", " ");

                // Head, script and style tags are first normalized to bare forms so the removal
                // patterns below match them whatever their attributes or spacing.
                result = Regex.Replace(result, @"<( )*head([^>])*>", "<head>",
                  RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"(<( )*(/)( )*head( )*>)", "</head>",
                  RegexOptions.IgnoreCase);
                // Greedy match: everything from the first <head> to the last </head> is removed.
                result = Regex.Replace(result, "(<head>).*(</head>)", string.Empty,
                         RegexOptions.IgnoreCase);

                result = Regex.Replace(result, @"<( )*script([^>])*>", "<script>",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"(<( )*(/)( )*script( )*>)", "</script>",
                         RegexOptions.IgnoreCase);
                // Lazy match: each script block is removed on its own, keeping the text between
                // blocks; style blocks below work the same way.
                result = Regex.Replace(result, "(<script>).*?(</script>)", string.Empty,
                         RegexOptions.IgnoreCase);

                result = Regex.Replace(result, @"<( )*style([^>])*>", "<style>",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"(<( )*(/)( )*style( )*>)", "</style>",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result, "(<style>).*?(</style>)", string.Empty,
                         RegexOptions.IgnoreCase);

                // Cells become tabs, br and li single breaks, and div, tr and p opening tags
                // double breaks; these must run before the catch-all tag removal below.
                result = Regex.Replace(result, @"<( )*td([^>])*>", "\t",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"<( )*br( )*>", "\r",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"<( )*li( )*>", "\r",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"<( )*div([^>])*>", "\r\r",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"<( )*tr([^>])*>", "\r\r",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"<( )*p([^>])*>", "\r\r",
                         RegexOptions.IgnoreCase);

                // Removes every remaining tag, closing tags included.
                result = Regex.Replace(result, @"<[^>]*>", string.Empty,
                         RegexOptions.IgnoreCase);

                result = Regex.Replace(result, @" ", " ",
                         RegexOptions.IgnoreCase);
                // Common named entities are turned into text equivalents before the catch-all
                // entity removal.
                result = Regex.Replace(result, @"&bull;", " * ",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"&lsaquo;", "<",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"&rsaquo;", ">",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"&trade;", "(tm)",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"&frasl;", "/",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"&lt;", "<",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"&gt;", ">",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"&copy;", "(c)",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"&reg;", "(r)",
                         RegexOptions.IgnoreCase);

                // Any other entity with 2 to 6 characters between & and ; is dropped: "A &amp; B"
                // becomes "A  B".
                result = Regex.Replace(result, @"&(.{2,6});", string.Empty,
                         RegexOptions.IgnoreCase);

                result = result.Replace("\n", "\r");

                // Spaces or tabs lying between breaks and tabs are removed so the loop below sees
                // contiguous runs.
                result = Regex.Replace(result, @"(\r)( )+(\r)", "\r\r",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"(\t)( )+(\t)", "\t\t",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"(\t)( )+(\r)", "\t\r",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"(\r)( )+(\t)", "\r\t",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"(\r)(\t)+(\r)", "\r\r",
                         RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"(\r)(\t)+", "\r\t",
                         RegexOptions.IgnoreCase);

                string breaks = "\r\r\r";
                string tabs = "\t\t\t\t\t";
                // Each pass shortens runs of the current length: breaks start at three \r and tabs
                // at five \t, each growing by one per pass, so "\r\r\r" becomes "\r\r" on the
                // first pass; the bound is re-read each pass as result shrinks.
                for (int index = 0; index < result.Length; index++)
                {
                    result = result.Replace(breaks, "\r\r");
                    result = result.Replace(tabs, "\t\t\t\t");
                    breaks += "\r";
                    tabs += "\t";
                }

                return result;
            }
            catch (Exception e)
            {
                TraceEx.WriteLine("The function, StripHTML, fails for the reason:" + e.Message);
                return source;
            }
            
        }

        /// <summary>
        /// Builds multipart alternatives: the plain view is added before the HTML view, and mail
        /// clients generally prefer the last alternative they can display.
        /// </summary>
        private void EmbedImageToEditor(IList<MailItem> fileInventory)
        {

            //convert to plain text
            String convertedPlainText = this.StripHTML(dataModel.LetterHTML);

            AlternateView plainView = AlternateView.CreateAlternateViewFromString(convertedPlainText, null, MediaTypeNames.Text.Plain);

            AlternateView htmlView = AlternateView.CreateAlternateViewFromString(dataModel.LetterHTML, null, MediaTypeNames.Text.Html);
            LinkedResource inline;
            foreach (MailItem data in fileInventory)
            {
                // As with attachments, the first empty LocalPath stops the loop.
                if (data.LocalPath == String.Empty)
                {
                    break;
                }

                // Every embedded file is labelled image/jpeg; the ContentId taken from CID is what
                // a cid: reference in the letter's HTML resolves to.
                inline = new LinkedResource(data.LocalPath, MediaTypeNames.Image.Jpeg);
                inline.ContentId = data.CID;
                htmlView.LinkedResources.Add(inline);
            }
            this.mailMessage.AlternateViews.Add(plainView);
            this.mailMessage.AlternateViews.Add(htmlView);
        }

        // Authenticate : Method to authenticate with mail account and get contacts list.
        //
        //  Return value : integer
        //                    0 - successful login information.
        //                    1 - incorrect time zone.
        //                    2 - incorrect login information.
        //              
        private Int32 Authenticate()
        {
            Int32 result = 0; // 1 - incorrect time zone; 2 - incorrect login information

            Int32 index;
            try
            {
                #region new implementation
                Google.GData.Contacts.ContactsService myService = new Google.GData.Contacts.ContactsService("Golden Gate");
                myService.setUserCredentials(dataModel.Account, dataModel.Password);

                Google.GData.Contacts.ContactsQuery query = new Google.GData.Contacts.ContactsQuery(Google.GData.Contacts.ContactsQuery.CreateContactsUri("default"));
                // At most 10000 contact entries are requested in one query.
                query.NumberToRetrieve = 10000;
                Google.GData.Contacts.ContactsFeed contactsFeed = myService.Query(query);
                List<String> listOfAddress = new List<string>();
                foreach (Google.GData.Contacts.ContactEntry entry in contactsFeed.Entries)
                {
                    foreach(EMail email in entry.Emails)
                    {
                        // Addresses are lowercased before the duplicate check, so the same address
                        // in two contacts, or in different case, is kept once.
                        if(listOfAddress!= null && !listOfAddress.Contains(email.Address.ToLower()))
                        {
                            listOfAddress.Add(email.Address.ToLower());
                        }
                    }
                }

                Int32 numberOfContacts = listOfAddress.Count;
                this.contactsMailAddress = new string[numberOfContacts];
                index = 0;

                foreach (String item in listOfAddress)
                {
                    // Copied into an array sized to the distinct count, replacing any list from an
                    // earlier call.
                    this.contactsMailAddress[index++] = String.Copy(item);
                }
                #endregion

                result = 0;
            }
            catch (Exception e)
            {
                String errorMessages = String.Empty;
                Exception innerException = e;
                do
                {
                    errorMessages += innerException.Message;
                    innerException = innerException.InnerException;
                } while (innerException != null);

                // Any exception counts as a failed login; the code depends only on whether the
                // joined messages contain "401": if so 1, otherwise 2.
                if (errorMessages.ToLower().Contains("401"))
                {
                    result = 1;
                }
                else
                {
                    result = 2;
                }
            }
            return result;
        }

        /// <summary>
        /// Limits used by IsWithinLimitation; only recipient count and subject length are checked.
        /// </summary>
        private static Int32 To_limitation = 100;
        private static Int32 Subject_limitation = 500;

        private bool IsWithinLimitation(MailAddressCollection address, String subject, String Mailbody)
        {
            // Example: 100 recipients pass and 101 fail; a 500-character subject passes and 501
            // fails.
            if(address.Count > To_limitation)
            {
                return false;
            }
            if(subject.Length > Subject_limitation)
            {
                return false;
            }
            return true;
        }
    }
}
