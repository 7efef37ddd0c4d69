/*
 * LINQ to SQL row recording a message UID already seen in one mailbox. Mailbox id and UID together
 * form the key, and LastFoundDate holds the time of the last run that saw it.
 */
using System;
using System.Data.Linq.Mapping;

namespace RalleNix.Pop3.Data
{
	[Table]
	public class Message
	{
		private int _popInfoId;

		private string _messageId;

		private DateTime _lastFoundDate;

		[Column(IsPrimaryKey = true)]
		public int PopInfoId
		{
			get { return _popInfoId; }
			set { _popInfoId = value; }
		}

		[Column(IsPrimaryKey = true)]
		public string MessageId
		{
			get { return _messageId; }
			set { _messageId = value; }
		}

		[Column]
		public DateTime LastFoundDate
		{
			get { return _lastFoundDate; }
			set { _lastFoundDate = value; }
		}
	}
}
