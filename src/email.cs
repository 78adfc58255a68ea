using System.Net;
using System.Net.Mail;
using System;

namespace WSJT_X_HrdLogLookup
{
	class Email
	{
		/// <summary>
		/// Returns "1" on success, otherwise a readable error text; callers must compare against
		/// "1" rather than test for empty.
		/// </summary>
		public String SendEmail(string toAddress, string subject, string message, string fromAddress, string username, string password, string smtp, int port)
		{
			// siden har eksempler til at sende via gmail https://support.google.com/accounts/answer/6010255?hl=en

			var m = new MailMessage();
			m.Subject = subject;
			m.Body = message;

			var s = new SmtpClient();
			// SSL is always on, so the server given in smtp must accept a secured connection on
			// the chosen port.
			s.EnableSsl = true;
			s.DeliveryMethod = SmtpDeliveryMethod.Network;
			s.UseDefaultCredentials = false;
			s.Credentials = new NetworkCredential(username, password);
			// Ten seconds in milliseconds; a slower server ends up in the catch and is reported as
			// a failure.
			s.Timeout = 10000;

			try
			{
				// An empty server, a port that is not above 0 (an empty port box gives 0), or a
				// malformed or empty address throws here and comes back as the error text.
				s.Host = smtp;
				s.Port = port;
				m.From = new MailAddress(fromAddress);
				m.To.Add(toAddress);
				s.Send(m);
				return "1"; // mail was sent ok
			}
			catch (Exception ex)
			{
				return "Fail to send e-mail. Errormessage:\r\n" + ex.Message;
			}
			finally
			{
				// Runs after either return, so the message and the client are disposed on success
				// and on failure alike.
				m.Dispose();
				s.Dispose();
			}
		}

		/// <summary>
		/// Only a FormatException counts as invalid; null or empty input raises other exceptions
		/// that are not caught here.
		/// </summary>
		public bool isValid(string emailaddress)
		{
			try
			{
				MailAddress m = new MailAddress(emailaddress);

				return true;
			}
			catch (FormatException)
			{
				return false;
			}
		}


	}
}
