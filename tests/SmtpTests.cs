/*
 * Sends one message with two To addresses, one Cc, one Bcc and a text attachment through a local
 * SMTP server. The test then reads the single delivered file from the "new" folder of the maildir
 * named by TEST_MAILDIR. It checks that the subject, body, attachment name and every address
 * appear in that file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using com.galnotia.sw.core.system.net;
using Xunit;

namespace com.galnotia.sw.core.tests
{
    public class SmtpTests
    {
        // The smtp server is the one that tests/run.sh starts, delivering into the maildir it names.
        [Fact]
        public async Task SendsToCcAndBccWithAnAttachment()
        {
            string[] To = { "first@example.org", "second@example.org" };
            string[] Cc = { "copy@example.org" };
            string[] Bcc = { "hidden@example.org" };
            List<Smtp.SmtpAttachment> Attachments = new List<Smtp.SmtpAttachment> { new Smtp.SmtpAttachment { Data = Encoding.UTF8.GetBytes("report"), Name = "report.txt" } };

            await Smtp.SendAsync(To, Cc, Bcc, "sender@example.org", "The body", "The subject", "127.0.0.1", "2525", null, null, Attachments);

            // Single() throws if the folder holds zero messages or more than one, so the maildir
            // must be empty before the test runs.
            string Message = File.ReadAllText(Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("TEST_MAILDIR"), "new")).Single());

            Assert.Contains("Subject: The subject", Message);
            Assert.Contains("The body", Message);
            Assert.Contains("report.txt", Message);
            Assert.All(To.Concat(Cc).Concat(Bcc), Address => Assert.Contains(Address, Message));
            // An empty subject makes SendAsync throw ArgumentNullException. This call also leaves
            // out the attachments argument.
            await Assert.ThrowsAsync<ArgumentNullException>(() => Smtp.SendAsync(To, Cc, Bcc, "sender@example.org", "The body", "", "127.0.0.1", "2525", null, null));
        }
    }
}
