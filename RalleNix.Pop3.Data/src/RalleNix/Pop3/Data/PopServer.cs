/*
 * LINQ to SQL row naming a POP3 host and port, with an id the database assigns. UpdateAccount
 * connects to it, letting MailKit choose TLS automatically.
 */
using System.Data.Linq.Mapping;

namespace RalleNix.Pop3.Data
{
	[Table]
	public class PopServer
	{
		private int _popServerId;

		private string _name;

		private short _port;

		[Column(IsDbGenerated = true, IsPrimaryKey = true)]
		public int PopServerId
		{
			get { return _popServerId; }
			set { _popServerId = value; }
		}

		[Column]
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		[Column]
		public short Port
		{
			get { return _port; }
			set { _port = value; }
		}
	}
}
