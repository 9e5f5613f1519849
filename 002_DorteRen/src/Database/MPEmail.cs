/*
 * Sends one report e-mail using SMTP settings read from the database configuration. The
 * constructor pulls the sender, server, port, credentials and flags through GetConfigurationValue.
 * Callers then fill To, CC, BCC, Subject, Body and Attachment, and Send picks a delivery path from
 * the port. Ports 25 and 587 go through System.Net.Mail with one message for all addresses, while
 * port 465 goes through the System.Web.Mail API configured by CDO fields. Invalid addresses
 * surface as EmailSenderException, and other send failures propagate from the mail libraries.
 */
using System.Collections.Generic;
using DorteRen.Database.Email;

namespace DorteRen.Database
{
	#region definitions
	/// <summary>  Summary description for MPEmail.
	/// </summary>
	public class MPEmail
	{
		private string m_sSource = "";
		/// <summary>
		/// Recipient lists start null, and both send paths treat a null list as empty.
		/// </summary>
		private List<string> m_sDest;
		private List<string> m_sCC;
		private List<string> m_sBCC;
		private string m_sText = "";
		private string m_sFile = "";
		private string m_sSubject = "";

		private string m_sSmtpServer = "localhost";
		/// <summary>
		/// Kept when the configured port fails to parse, so an unparseable ERP_SMTPPORT value sends
		/// on port 25.
		/// </summary>
		private int m_Port = 25;
		private bool m_Login = false;
		private string m_User = "";
		private string m_Password = "";
		private bool m_SSL = false;
		#endregion

		#region properties
		/// <summary>
		/// Configuration key names passed to GetConfigurationValue; TRUE is the text that turns the
		/// SSL and login flags on.
		/// </summary>
		public const string ERP_SMTPSERVER = "ERP_SMTPSERVER"; 
		public const string ERP_SMTPPORT = "ERP_SMTPPORT";
		public const string ERP_SMTPUSER = "ERP_SMTPUSER";
		public const string ERP_SMTPPASSWORD = "ERP_SMTPPASSWORD";
		public const string ERP_SMTPSSL = "ERP_SMTPSSL";
		public const string ERP_SMTPFROM = "ERP_SMTPFROM";
		public const string ERP_SMTPLOGIN = "ERP_SMTPLOGIN";
		public const string TRUE = "TRUE";
		public const string FALSE = "FALSE";

		public string From
		{
			get { return m_sSource; }
			// An empty or null sender is replaced with a fixed default address, so From never
			// reads back empty after being set.
			set
			{
				m_sSource = value;
				if (m_sSource == null || m_sSource.Length == 0)
					m_sSource = "report@reports.example";
			}
		}

		public List<string> To 
		{
			get { return m_sDest; }
			set { m_sDest = value; }
		}
		
		public List<string> CC
		{
			get { return m_sCC; }
			set { m_sCC = value; }
		}

		public List<string> BCC
		{
			get { return m_sBCC; }
			set { m_sBCC = value; }
		}

		public string Body 
		{
			get { return m_sText;}
			set { m_sText = value;}
		}

		public string Attachment
		{
			get { return m_sFile; }
			set { m_sFile = value; }
		}

		public string Subject 
		{
			get { return m_sSubject; }
			set { m_sSubject = value; }
		}

		public string SmtpServer
		{
			get { return m_sSmtpServer;}
			set { m_sSmtpServer = value;}
		}

		public int Port
		{
			get { return m_Port; }
			set { m_Port = value; }
		}

		public string UserName
		{
			get { return m_User;}
			set { m_User = value;}
		}

		public string Password
		{
			get { return m_Password; }
			set { m_Password = value; }
		}

		public bool UseSsl
		{
			get { return m_SSL; }
			set { m_SSL = value; }
		}

		public bool Login
		{
			get { return m_Login; }
			set { m_Login = value; }
		}
		#endregion

		#region constructors
		/// <summary>
		/// Reads every setting once, so later configuration changes are not seen by this instance.
		/// </summary>
		public MPEmail(SingleDatabase db)
		{
			From = db.GetConfigurationValue(ERP_SMTPFROM);
			SmtpServer = db.GetConfigurationValue(ERP_SMTPSERVER);
			try
			{
				Port = System.Convert.ToInt32(db.GetConfigurationValue(ERP_SMTPPORT));
			}
			catch
			{
			}
			UserName = db.GetConfigurationValue(ERP_SMTPUSER);
			Password = db.GetConfigurationValue(ERP_SMTPPASSWORD);
			// SSL matches TRUE in any letter case, while the login flag on the next line needs the
			// exact upper-case text; "true" turns SSL on but leaves Login false.
			UseSsl = db.GetConfigurationValue(ERP_SMTPSSL).ToUpper() == TRUE;
			Login = db.GetConfigurationValue(ERP_SMTPLOGIN) == TRUE;
		}
		#endregion

		#region methods
		/// <summary>
		/// Returns false without contacting any server when Port is anything but 25, 465 or 587;
		/// for example, port 2525 returns false. True only means the chosen send path finished
		/// without throwing.
		/// </summary>
		public bool Send()
		{
			switch (Port)
			{
				case 465:
					SendEmailPort465(To, CC, BCC, Subject, Body, From, SmtpServer, Port, UseSsl, UserName, Password, Attachment);
					return true;
				case 25:
				case 587:
					SendEmailPort25And587(To, CC, BCC, Subject, Body, From, SmtpServer, Port, UseSsl, UserName, Password, Attachment);
					return true;
				default:
					return false;
			}
		}
		#endregion

		#region constants
		/// <summary>
		/// Ten seconds in milliseconds, used as SmtpClient.Timeout; the CDO connection-timeout
		/// field gets it in seconds.
		/// </summary>
		const int Timeout = 10*1000;
		#endregion

		#region private_methods
		/// <summary>
		/// Builds one MailMessage carrying all addresses and sends it in a single call. Each
		/// address is checked as it is added, and the first invalid one aborts the send with an
		/// EmailSenderException that names it. The port arrives as decimal to match the shared
		/// signature and is cast back to int for SmtpClient.
		/// </summary>
		private static void SendEmailPort25And587(List<string> recipients, List<string> ccs, List<string> bccs, string subject, string message, string senderAddress, string smtpServer, decimal port,
											  bool useSsl, string userName, string password, string attachment)
		{
			System.Net.Mail.MailMessage eMail = new System.Net.Mail.MailMessage();
			System.Net.Mail.SmtpClient SmtpServer;

			try
			{
				// MailAddress rejects a malformed sender, and its message is wrapped so callers
				// see one exception type.
				eMail.From = new System.Net.Mail.MailAddress(senderAddress);
			}
			catch (System.Exception ee)
			{
				throw new EmailSenderException("Invalid sender address: " + ee.Message);
			}

			foreach (string recipient in recipients ?? System.Linq.Enumerable.Empty<string>())
			{
				try
				{
					eMail.To.Add(recipient);
				}
				catch (System.Exception ee)
				{
					throw new EmailSenderException("Invalid recipient address '" + recipient + "': " +
												   ee.Message);
				}
			}

			foreach (string cc in ccs ?? System.Linq.Enumerable.Empty<string>())
			{
				try
				{
					eMail.CC.Add(cc);
				}
				catch (System.Exception ee)
				{
					throw new EmailSenderException("Invalid recipient address '" + cc + "': " +
												   ee.Message);
				}
			}

			foreach (string bcc in bccs ?? System.Linq.Enumerable.Empty<string>())
			{
				try
				{
					eMail.Bcc.Add(bcc);
				}
				catch (System.Exception ee)
				{
					throw new EmailSenderException("Invalid recipient address '" + bcc + "': " +
												   ee.Message);
				}
			}

			eMail.Subject = subject;
			eMail.Body = message;
			// Only an empty string skips the attachment; any other value is taken as a file path
			// by System.Net.Mail.Attachment.
			if (attachment != string.Empty)
			{
				eMail.Attachments.Add(new System.Net.Mail.Attachment(attachment));
			}
			SmtpServer = new System.Net.Mail.SmtpClient
			{
				Host = smtpServer,
				Port = (int)port,
				EnableSsl = useSsl,
				DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network,
				UseDefaultCredentials = false,
				Timeout = Timeout
			};

			// Port 25 authenticates with the process's default credentials, and port 587 with the
			// configured user name and password.
			if (port == 25)
			{
				SmtpServer.UseDefaultCredentials = true;
			}
			else if (port == 587)
			{
				SmtpServer.Credentials = new System.Net.NetworkCredential(userName, password);
			}
			// SmtpClient.Send blocks until the server accepts the message or the timeout elapses.
			try
			{
				SmtpServer.Send(eMail);
			}
			finally
			{
				// cleanup
				eMail.Dispose();
			}
		}

		/// <summary>
		/// Sends through System.Web.Mail, whose behaviour comes from the CDO configuration fields
		/// added below: send by port, basic authentication, server, port, credentials, SSL flag and
		/// connection timeout. Marking this method Obsolete keeps the compiler from warning about
		/// the obsolete API used inside it.
		/// </summary>
		[System.Obsolete]
		private static void SendEmailPort465(List<string> recipients, List<string> ccs, List<string> bccs, string subject, string message, string senderAddress, string smtpServer, decimal port,
											 bool useSsl, string userName, string password, string attachment)
		{
			System.Web.Mail.MailMessage helper = new System.Web.Mail.MailMessage
			{
				From = senderAddress,
				Subject = subject,
				Body = message
			};

			if (attachment != string.Empty)
			{
				helper.Attachments.Add(new System.Web.Mail.MailAttachment(attachment));
			}

			helper.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusing",
							  CdoSendUsing.Port);
			helper.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate",
							  CdoProtocolsAuthentication.Basic);
			helper.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserver",
							  smtpServer);
			helper.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserverport",
							  port);
			helper.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusername",
							  userName);
			helper.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendpassword",
							  password);
			helper.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpusessl",
							  useSsl);
			helper.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpconnectiontimeout",
							  Timeout / 1000);
			// Each entry overwrites the To, Cc or Bcc field and triggers its own Send, so the
			// message goes out once per address. An invalid address stops the loop after the
			// earlier addresses have already been sent.
			foreach (string recipient in recipients ?? System.Linq.Enumerable.Empty<string>())
			{
				try
				{
					helper.To = recipient;
				}
				catch (System.Exception ee)
				{
					throw new EmailSenderException("Invalid recipient address '" + recipient + "': " +
												   ee.Message);
				}
				System.Web.Mail.SmtpMail.Send(helper);
			}

			foreach (string cc in ccs ?? System.Linq.Enumerable.Empty<string>())
			{
				try
				{
					helper.To = string.Empty;
					helper.Cc = cc;
				}
				catch (System.Exception ee)
				{
					throw new EmailSenderException("Invalid recipient address '" + cc + "': " +
												   ee.Message);
				}
				System.Web.Mail.SmtpMail.Send(helper);
			}

			foreach (string bcc in bccs ?? System.Linq.Enumerable.Empty<string>())
			{
				try
				{
					helper.To = string.Empty;
					helper.Cc = string.Empty;
					helper.Bcc = bcc;
				}
				catch (System.Exception ee)
				{
					throw new EmailSenderException("Invalid recipient address '" + bcc + "': " +
												   ee.Message);
				}
				System.Web.Mail.SmtpMail.Send(helper);
			}
		}
		#endregion
	}
}
