/*
 * Copies mail from each configured POP3 mailbox to its destination once. UpdateAccounts sets up
 * the database and runs UpdateAccount per mailbox; an error is logged and makes the result false
 * without stopping the other mailboxes. UpdateAccount delivers each server UID missing from the
 * state database, stamps every UID seen with this run's time, and then deletes rows left
 * unstamped. Deliver writes .eml files to the archive and pickup folders, or sends by SMTP when
 * there is no pickup folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MailKit.Net.Pop3;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using RalleNix.Pop3.Data;

namespace RalleNix.Pop3
{
	public class Pop3Library
	{
		public bool UpdateAccounts()
		{
			DataAccess dataAccess = new DataAccess();
			DatabaseUtilities.SetupDatabase(dataAccess);
			bool success = true;
			foreach (PopInfo popInfo in dataAccess.GetPopInfoList())
			{
				try
				{
					UpdateAccount(dataAccess, popInfo);
				}
				catch (Exception error)
				{
					WriteApplicationEvent(popInfo.Description + ": " + error.Message, EventLogEntryType.Error);
					success = false;
				}
			}
			return success;
		}

		public static void WriteApplicationEvent(string message, EventLogEntryType type)
		{
			try
			{
				EventLog.WriteEntry("RalleNixPop3", message, type);
			}
			catch (Exception)
			{
				// A refused entry doesn't stop the program.
			}
		}

		private static void UpdateAccount(DataAccess dataAccess, PopInfo popInfo)
		{
			PopServer popServer = dataAccess.GetPopServer(popInfo.PopServerId);
			DestinationServer destination = dataAccess.GetDestinationServer(popInfo.DestinationServerId);
			// One timestamp for the whole run gives every UID seen the same LastFoundDate, which
			// the cleanup below relies on.
			DateTime foundDate = DateTime.Now;
			using (Pop3Client client = new Pop3Client())
			{
				client.Connect(popServer.Name, popServer.Port, SecureSocketOptions.Auto);
				client.Authenticate(popInfo.UserName, popInfo.Password);
				var messageIds = client.GetMessageUids();
				// The list position doubles as the message index for GetMessage, so UIDs and
				// messages pair up by order.
				for (int index = 0; index < messageIds.Count; index++)
				{
					Message message = dataAccess.GetMessage(popInfo.PopInfoId, messageIds[index]);
					if (message == null)
					{
						// Delivery comes before the row is added: if it throws, no row is saved
						// and the message is tried again next run.
						Deliver(client.GetMessage(index), destination, popInfo.EmailAddress);
						message = new Message { PopInfoId = popInfo.PopInfoId, MessageId = messageIds[index] };
						dataAccess.PopStateDb.Messages.InsertOnSubmit(message);
					}
					message.LastFoundDate = foundDate;
					// Saving after each message keeps those already delivered recorded even if a
					// later one fails.
					dataAccess.SaveStateChanges();
				}
				client.Disconnect(true);
			}
			// Those gone from the server: found before this run, less the database's date rounding.
			dataAccess.PopStateDb.Messages.DeleteAllOnSubmit(dataAccess.GetMissingMessages(popInfo.PopInfoId, foundDate.AddMilliseconds(-10)));
			dataAccess.SaveStateChanges();
		}

		private static void Deliver(MimeMessage mail, DestinationServer destination, string emailAddress)
		{
			// One name serves both copies, so the archive file matches the pickup file.
			string fileName = Guid.NewGuid() + ".eml";
			if (!string.IsNullOrEmpty(destination.ArchivePath))
				mail.WriteTo(Path.Combine(destination.ArchivePath, fileName));
			if (!string.IsNullOrEmpty(destination.PickupFolder))
				mail.WriteTo(Path.Combine(destination.PickupFolder, fileName));
			else using (SmtpClient client = new SmtpClient())
			{
				// Zero or less keeps MailKit's default timeout.
				if (destination.Timeout > 0)
					client.Timeout = destination.Timeout;
				// SslMode must name a SecureSocketOptions member, such as "None", or Enum.Parse
				// throws.
				client.Connect(destination.Name, destination.Port, (SecureSocketOptions)Enum.Parse(typeof(SecureSocketOptions), destination.SslMode));
				if (!string.IsNullOrEmpty(destination.UserName))
					client.Authenticate(destination.UserName, destination.Password);
				// The envelope sender is the first From mailbox (First throws if there is none),
				// and the only recipient is the mailbox's EmailAddress, whatever the headers say.
				client.Send(mail, mail.From.Mailboxes.First(), new MailboxAddress[] { MailboxAddress.Parse(emailAddress) });
				client.Disconnect(true);
			}
		}
	}
}
