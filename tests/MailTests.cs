/*
 * Calls Helper.SendEmail twice. While a netDumbster SMTP server listens on port 2526, the message
 * arrives once with its subject prefixed "DEV: ". After that server is disposed, the send fails
 * without throwing and the log gains "SendEmail FAILED".
 */
using System.IO;
using System.Net.Mail;
using netDumbster.smtp;
using Xunit;

namespace TordaDor.Tests
{
    public class MailTests
    {
        [Fact]
        public void SendEmailPrefixesDevAndLogsFailure()
        {
            using (SimpleSmtpServer server = SimpleSmtpServer.Start(2526))
            {
                new Helper().SendEmail(new MailMessage("leads@localhost", "sales@localhost", "New lead", "Body"));

                Assert.Equal(1, server.ReceivedEmailCount);
                Assert.Equal("DEV: New lead", server.ReceivedEmail[0].Headers["Subject"]);
            }

            Log.Delete();
            new Helper().SendEmail(new MailMessage("leads@localhost", "sales@localhost", "New lead", "Body"));

            Assert.Contains("SendEmail FAILED", File.ReadAllText(Log.Path));
        }
    }
}
