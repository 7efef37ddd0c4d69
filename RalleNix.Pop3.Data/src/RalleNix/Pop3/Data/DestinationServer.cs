/*
 * Maps a row of the DestinationServer table to an object through LINQ to SQL attributes, holding
 * the port, timeout, folder, credential and SSL settings of one destination server. Each mapped
 * property only reads and writes its backing field, so the context sees changes through the
 * property values. DataAccess returns instances from GetDestinationServer and
 * GetDestinationServerList.
 */
using System.Net.Mime;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using System.Xml.Serialization;

namespace RalleNix.Pop3.Data
{
    [Table(Name = "DestinationServer")]
    public class DestinationServer
    {
        private int _destinationServerId;

        private string _name;

        private short _port;

        private int _timeout;

        private string _pickupFolder;

        private string _archivePath;

        private string _userName;

        private string _password;

        /// <summary>
        /// Held as free text, and nothing here checks it against a fixed set of modes.
        /// </summary>
        private string _sslMode;

        public DestinationServer()
        {
        }

        /// <summary>
        /// The database generates this key on insert, so a new instance gets its value after
        /// SubmitChanges rather than from the caller.
        /// </summary>
        [Column(IsDbGenerated = true, IsPrimaryKey = true)]
        public int DestinationServerId
        {
            get { return _destinationServerId; }
            set { _destinationServerId = value; }
        }

        [Column]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Declared as short, so it holds values up to 32767.
        /// </summary>
        [Column]
        public short Port
        {
            get { return _port; }
            set { _port = value; }
        }

        [Column]
        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        [Column]
        public string PickupFolder
        {
            get { return _pickupFolder; }
            set { _pickupFolder = value; }
        }

        [Column]
        public string ArchivePath
        {
            get { return _archivePath; }
            set { _archivePath = value; }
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
        public string SslMode
        {
            get { return _sslMode; }
            set { _sslMode = value; }
        }
    }
}
