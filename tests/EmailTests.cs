using System;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace WSJT_X_HrdLogLookup.Tests
{
    /// <summary>
    /// Runs against the SMTP stand-in that stubs/start.sh starts on port 2525, which writes each
    /// message to $STUB_DIR/mail.
    /// </summary>
    public class EmailTests
    {
        private const string smtpServer = "127.0.0.1";
        private const int smtpPort = 2525;
        private readonly Email email = new Email();

        public EmailTests()
        {
            // The stand-in's certificate is self-signed; this test run trusts it.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
        }

        [Fact]
        public void AlertIsSentToTheSmtpServer()
        {
            string subject = "WSJT-X decoded a new country, Denmark " + Guid.NewGuid().ToString("N");

            Assert.Equal("1", email.SendEmail("me@example.org", subject, "The country: Denmark is not logged", "alerts@example.org", "alerts", "smtppass", smtpServer, smtpPort));

            string mailFolder = Path.Combine(Environment.GetEnvironmentVariable("STUB_DIR") ?? "/tmp/wsjtx-hrd-stubs", "mail");
            string message = Directory.GetFiles(mailFolder).Select(File.ReadAllText).Single(text => text.Contains(subject));
            Assert.Contains("From: alerts@example.org", message);
            Assert.Contains("To: me@example.org", message);
            Assert.Contains("The country: Denmark is not logged", message);
        }

        [Fact]
        public void FailuresComeBackAsErrorText()
        {
            string wrongPassword = email.SendEmail("me@example.org", "Test", "Test", "alerts@example.org", "alerts", "wrong", smtpServer, smtpPort);
            Assert.StartsWith("Fail to send e-mail.", wrongPassword);

            // "Send test e-mail" with the Recipient box left empty.
            string noRecipient = email.SendEmail("", "Test", "Test", "alerts@example.org", "alerts", "smtppass", smtpServer, smtpPort);
            Assert.StartsWith("Fail to send e-mail.", noRecipient);

            // "Send test e-mail" with the SMTP port box left empty, which gives port 0.
            string noPort = email.SendEmail("me@example.org", "Test", "Test", "alerts@example.org", "alerts", "smtppass", smtpServer, 0);
            Assert.StartsWith("Fail to send e-mail.", noPort);
        }
    }
}
