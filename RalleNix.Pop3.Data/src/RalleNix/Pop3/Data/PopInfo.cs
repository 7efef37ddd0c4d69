/*
 * LINQ to SQL row for one mailbox to fetch, with an id the database assigns. PopServerId and
 * DestinationServerId pick the PopServer and DestinationServer rows that UpdateAccount loads by
 * id, and UserName and Password are the POP3 login. Mail fetched from it is sent to EmailAddress,
 * and Description starts each error entry this mailbox writes to the event log.
 */
using System.Data.Linq.Mapping;

namespace RalleNix.Pop3.Data
{
	[Table]
	public class PopInfo
	{
		private int _popInfoId;

		private int _popServerId;

		private int _destinationServerId;

		private string _description;

		private string _userName;

		private string _password;

		private string _emailAddress;

		[Column(IsDbGenerated = true, IsPrimaryKey = true)]
		public int PopInfoId
		{
			get { return _popInfoId; }
			set { _popInfoId = value; }
		}

		[Column]
		public int PopServerId
		{
			get { return _popServerId; }
			set { _popServerId = value; }
		}

		[Column]
		public int DestinationServerId
		{
			get { return _destinationServerId; }
			set { _destinationServerId = value; }
		}

		[Column]
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		[Column]
		public string UserName
		{
			get { return _userName; }
			set { _userName = value; }
		}

		[Column]
		public string Password
		{
			get { return _password; }
			set { _password = value; }
		}

		[Column]
		public string EmailAddress
		{
			get { return _emailAddress; }
			set { _emailAddress = value; }
		}
	}
}
