/*
 * LINQ to SQL context over the state database of seen messages.
 */
using System.Data.Linq;

namespace RalleNix.Pop3.Data
{
	public class PopState : DataContext
	{
		public Table<Message> Messages;

		public PopState(string connection)
			: base(connection)
		{
		}
	}
}
