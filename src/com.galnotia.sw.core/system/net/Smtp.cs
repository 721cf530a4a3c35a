/*
 * Sends one mail message through an SMTP server in a single async call. It builds the client,
 * sender, recipient lists and in-memory attachments from the arguments, then disposes the message
 * and client afterwards. SmtpAttachment carries each attachment's bytes and display name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;

namespace com.galnotia.sw.core.system.net
{
    public static class Smtp
    {
        #region Static Methods
        /// <summary>
        /// from, message and subject must be non-blank, else ArgumentNullException is thrown
        /// without a parameter name. to, cc and bcc must be non-null arrays (empty is fine), and
        /// each address must parse, or MailAddress throws when the loops below enumerate it.
        /// Credentials are set only when both userId and password are non-blank, and a non-numeric
        /// port makes int.Parse throw.
        /// </summary>
        public static async Task SendAsync(String[] to, String[] cc, String[] bcc, String from, String message, String subject, String host, String port, String userId, String password, IList<SmtpAttachment> attachments = null)
        {
            if (String.IsNullOrWhiteSpace(from) || String.IsNullOrWhiteSpace(message) || String.IsNullOrWhiteSpace(subject)) throw new ArgumentNullException();

            using (SmtpClient SmtpClient = new SmtpClient())
            {
                SmtpClient.Host = host;
                SmtpClient.Port = int.Parse(port);

                if (!String.IsNullOrWhiteSpace(userId) && !String.IsNullOrWhiteSpace(password))
                    SmtpClient.Credentials = new NetworkCredential(userId, password);

                // The sender's display name is fixed; only the address comes from the caller.
                MailAddress FromAddress = new MailAddress(from, "Reports Engine");

                IEnumerable<MailAddress> ToAddresses = to.Select(str => new MailAddress(str));
                IEnumerable<MailAddress> CcAddresses = cc.Select(str => new MailAddress(str));
                IEnumerable<MailAddress> BccAddresses = bcc.Select(str => new MailAddress(str));

                using (MailMessage MailMessage = new MailMessage())
                {
                    MailMessage.Body = message;
                    MailMessage.Subject = subject;
                    MailMessage.From = FromAddress;

                    foreach (MailAddress ToAddr in ToAddresses)
                        MailMessage.To.Add(ToAddr);

                    foreach (MailAddress CcAddr in CcAddresses)
                        MailMessage.CC.Add(CcAddr);

                    foreach (MailAddress BccAddr in BccAddresses)
                        MailMessage.Bcc.Add(BccAddr);

                    if (attachments != null && attachments.Any())
                    {
                        foreach (SmtpAttachment attachment in attachments)
                        {
                            #pragma warning disable CA1416 // Validate platform compatibility
                            // Each attachment's bytes are wrapped in a MemoryStream. Disposing
                            // MailMessage at the end of the using block also disposes its
                            // attachments and their streams.
                            Attachment MailAttachment = new Attachment(new MemoryStream(attachment.Data), String.Format("{0}", attachment.Name));

                            MailMessage.Attachments.Add(MailAttachment);
                            #pragma warning restore CA1416 // Validate platform compatibility
                        }
                    }

                    await SmtpClient.SendMailAsync(MailMessage);
                }
            }
        }
        #endregion

        #region Sub Classes
        /// <summary>
        /// Holds one attachment's content and the file name shown to the recipient.
        /// </summary>
        public class SmtpAttachment
        {
            public byte[] Data { get; set; }
            public String Extension { get; set; }
            public String Name { get; set; }
        }
        #endregion
    }
}
