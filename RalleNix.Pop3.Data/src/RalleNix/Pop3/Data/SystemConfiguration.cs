/*
 * LINQ to SQL name and value settings row. Its id is not generated by the database, so callers
 * choose it, as the tests do with row 3.
 */
using System.Data.Linq.Mapping;

namespace RalleNix.Pop3.Data
{
	[Table]
	public class SystemConfiguration
	{
		private int _systemConfigurationId;

		private string _name;

		private string _value;

		[Column(IsPrimaryKey = true)]
		public int SystemConfigurationId
		{
			get { return _systemConfigurationId; }
			set { _systemConfigurationId = value; }
		}

		[Column]
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		[Column]
		public string Value
		{
			get { return _value; }
			set { _value = value; }
		}
	}
}
