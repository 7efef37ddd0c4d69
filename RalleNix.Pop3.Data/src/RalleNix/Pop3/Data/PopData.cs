/*
 * LINQ to SQL context over the configuration database: mailboxes, POP3 servers, destinations and
 * settings.
 */
using System.Data.Linq;

namespace RalleNix.Pop3.Data
{
	public class PopData : DataContext
	{
		public Table<PopInfo> PopMailboxes;

		public Table<PopServer> PopServers;

		public Table<DestinationServer> DestinationServers;

		public Table<SystemConfiguration> SystemConfigurations;

		public PopData(string connection)
			: base(connection)
		{
		}
	}
}
