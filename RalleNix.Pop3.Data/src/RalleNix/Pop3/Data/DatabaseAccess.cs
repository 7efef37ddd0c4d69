/*
 * Wraps two LINQ to SQL contexts and exposes query and save methods over them: one context holds
 * per-mailbox message state, the other holds mailboxes, POP servers, destination servers and
 * system configuration. DataAccess builds both contexts from Base64-decoded strings when it is
 * constructed. Its lookups filter one table by key and return either a materialized list or a
 * single entity, with null when nothing matches. Changes to returned entities are tracked by the
 * context that produced them and are written only when SaveStateChanges or SaveDataChanges is
 * called. DatabaseUtilities.SetupDatabase creates a missing directory and missing databases, and
 * upgrades the data schema when its stored version row is missing or older.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pop3Library;

namespace RalleNix.Pop3.Data
{
    public class DataAccess
    {
        #region Instance variables
        /// <summary>
        /// Each context is created once per DataAccess from a decoded argument, and the setup code
        /// later reads each database file path from that context's Connection.Database.
        /// </summary>
        readonly private PopState _popStateDb = new PopState(StringDecoder.DecodeUnicodeBase64("RABhAHQAYQAgAFMAbwB1AHIAYwBlAD0AfABEAGEAdABhAEQAaQByAGUAYwB0AG8AcgB5AHwAXABEAGEAdABhAFwAUwBUAFAAbwBwAFMAdABhAHQAZQAuAHMAZABmAA=="));
        readonly private PopData _popDataDb = new PopData(StringDecoder.DecodeUnicodeBase64("RABhAHQAYQAgAFMAbwB1AHIAYwBlAD0AfABEAGEAdABhAEQAaQByAGUAYwB0AG8AcgB5AHwAXABEAGEAdABhAFwAUwBUAFAAbwBwAEQAYQB0AGEALgBzAGQAZgA="));
        #endregion

        #region Properties
        /// <summary>
        /// Exposed so DatabaseUtilities can create, inspect and alter the state database directly
        /// through its context.
        /// </summary>
        public PopState PopStateDb
        {
            get { return _popStateDb; }
        }

        public PopData PopDataDb
        {
            get { return _popDataDb; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Returns an unexecuted query, so it runs against the state context each time it is
        /// enumerated and callers can compose further filters onto it.
        /// </summary>
        public IQueryable<Message> GetMessages(int popInfoId)
        {
            IQueryable<Message> items =
                from m in _popStateDb.Messages
                where m.PopInfoId == popInfoId
                select m;

            return items;
        }

        /// <summary>
        /// The date bound is inclusive: a message whose LastFoundDate equals lastFoundDate is
        /// included. Unlike GetMessages, the result is materialized immediately.
        /// </summary>
        public List<Message> GetMissingMessages(int popInfoId, DateTime lastFoundDate)
        {
            IQueryable<Message> items = 
                from m in _popStateDb.Messages
                where m.PopInfoId == popInfoId &&
                    m.LastFoundDate <= lastFoundDate
                select m;

            return items.ToList();
        }

        /// <summary>
        /// Count and First each run a separate query, so the database is queried twice. The result
        /// is null when no message of that mailbox has the id, and the first match when several do.
        /// </summary>
        public Message GetMessage(int popInfoId, string messageId)
        {
            IQueryable<Message> items =
                from m in _popStateDb.Messages
                where m.PopInfoId == popInfoId &&
                    m.MessageId == messageId
                select m;

            if (items.Count() <= 0)
            {
                return null;
            }

            return items.First();
        }

        /// <summary>
        /// Uses the same count-then-first pattern as GetMessage, returning null when the id is
        /// absent.
        /// </summary>
        public PopInfo GetPopInfo(int popInfoId)
        {
            IQueryable<PopInfo> items =
                from p in _popDataDb.PopMailboxes
                where p.PopInfoId == popInfoId
                select p;
            if (items.Count() <= 0)
                return null;

            return items.First();
        }

        /// <summary>
        /// Matches Description exactly, so several mailboxes sharing one description are all
        /// returned, and an empty list means none match.
        /// </summary>
        public List<PopInfo> GetPopInfo(string mailboxDescription)
        {
            IQueryable<PopInfo> items =
                from p in _popDataDb.PopMailboxes
                where p.Description == mailboxDescription
                select p;

            return items.ToList();
        }

        public List<PopInfo> GetPopInfoList(int popServerId)
        {
            IQueryable<PopInfo> items =
                from p in _popDataDb.PopMailboxes
                where p.PopServerId == popServerId
                select p;

            return items.ToList();
        }

        /// <summary>
        /// Returns every mailbox with no filter.
        /// </summary>
        public List<PopInfo> GetPopInfoList()
        {
            var items = from p in _popDataDb.PopMailboxes select p;

            return items.ToList();
        }

        public PopServer GetPopServer(int popServerId)
        {
            IQueryable<PopServer> items =
                from p in _popDataDb.PopServers
                where p.PopServerId == popServerId
                select p;
            if (items.Count() <= 0)
                return null;

            return items.First();
        }

        public List<PopServer> GetPopServerList()
        {
            var items = from p in _popDataDb.PopServers select p;
            return items.ToList();
        }

        public DestinationServer GetDestinationServer(int destinationServerId)
        {
            IQueryable<DestinationServer> items =
                from d in _popDataDb.DestinationServers
                where d.DestinationServerId == destinationServerId
                select d;
            if (items.Count() <= 0)
                return null;

            return items.First();
        }

        public List<DestinationServer> GetDestinationServerList()
        {
            var items = from p in _popDataDb.DestinationServers select p;
            return items.ToList();
        }

        /// <summary>
        /// Looks up a configuration row by id, and SetupDatabase calls it with the DatabaseVersion
        /// row id.
        /// </summary>
        public SystemConfiguration GetConfiguration(int id)
        {
            IQueryable<SystemConfiguration> items =
                from c in _popDataDb.SystemConfigurations
                where c.SystemConfigurationId == id
                select c;
            if (items.Count() <= 0)
                return null;

            return items.First();
        }

        

        /// <summary>
        /// Persists the pending inserts, updates and deletes tracked by the state context, so
        /// entities from that context must be saved here rather than through SaveDataChanges.
        /// </summary>
        public void SaveStateChanges()
        {
            PopStateDb.SubmitChanges();
        }

        public void SaveDataChanges()
        {
            PopDataDb.SubmitChanges();
        }
        #endregion
    }

    public class DatabaseUtilities
    {
        #region Consts
        private const string DataSchemaVersion = "2";    // Current data schema version
        #endregion

        
        #region Public methods
        /// <summary>
        /// A database is created only when the context reports it missing and no file exists at its
        /// path. A newly created data database gets its version row set directly to the decoded
        /// target value, which skips migration. An existing data database is migrated only when its
        /// version row is missing or compares lower than that target.
        /// </summary>
        public static void SetupDatabase(DataAccess dataAccess)
        {
            // The directory must exist before CreateDatabase can place the data database file in
            // it.
            if (!Directory.Exists(Path.GetDirectoryName(dataAccess.PopDataDb.Connection.Database)))
                Directory.CreateDirectory(Path.GetDirectoryName(dataAccess.PopDataDb.Connection.Database));

            // Both checks must fail before creation, so an existing file is not recreated even
            // when DatabaseExists reports false.
            if (!dataAccess.PopStateDb.DatabaseExists() && !File.Exists(dataAccess.PopStateDb.Connection.Database))
            {
                dataAccess.PopStateDb.CreateDatabase();
            }


            if (!dataAccess.PopDataDb.DatabaseExists() && !File.Exists(dataAccess.PopDataDb.Connection.Database))
            {
                dataAccess.PopDataDb.CreateDatabase();
                // The version row is queued for insertion with an initial value, then overwritten
                // before the single SubmitChanges writes it.
                SystemConfiguration config = CreateVersionConfiguration(dataAccess);
                config.Value = StringDecoder.DecodeUnicodeBase64("MgA=");
                dataAccess.PopDataDb.SubmitChanges();
            }
            else
            {
                SystemConfiguration config = dataAccess.GetConfiguration((int)SystemSettingRows.DatabaseVersion);
                if (config == null || Utilities.CompareVersions(config.Value, StringDecoder.DecodeUnicodeBase64("MgA=")) < 0)
                    UpdateDatabaseVersion(config, dataAccess);
            }
        }
        #endregion

        #region Static methods
        /// <summary>
        /// Inserts a version row when none exists, then, if the stored version is below the target,
        /// runs a probe and possibly schema commands before recording the target version. The final
        /// SubmitChanges saves the new or changed row.
        /// </summary>
        private static void UpdateDatabaseVersion(SystemConfiguration config, DataAccess dataAccess)
        {
            if (config == null)
            {
                config = CreateVersionConfiguration(dataAccess);
            }

            if (Utilities.CompareVersions(config.Value, StringDecoder.DecodeUnicodeBase64("MgA=")) < 0)
            {
                // Runs a decoded query on the data database that yields integers. The two decoded
                // commands below run only when that query yields no row or a zero, so an upgrade
                // rerun after they succeed does not repeat them.
                IEnumerable<int> columnCount =
                    dataAccess.PopDataDb.ExecuteQuery<int>(StringDecoder.DecodeUnicodeBase64("UwBFAEwARQBDAFQAIAAyACAARgBSAE8ATQAgAEkATgBGAE8AUgBNAEEAVABJAE8ATgBfAFMAQwBIAEUATQBBAC4AQwBPAEwAVQBNAE4AUwAgAHcAaABlAHIAZQAgAFQAQQBCAEwARQBfAE4AQQBNAEUAPQAnAFAAbwBwAFMAZQByAHYAZQByACcAIABhAG4AZAAgAEMATwBMAFUATQBOAF8ATgBBAE0ARQA9ACcATABvAGcAaQBuAFQAeQBwAGUAJwA="));
                using (var enumCount = columnCount.GetEnumerator())
                    if (!enumCount.MoveNext() || enumCount.Current == 0)
                    {
                        // ExecuteCommand runs immediately, outside SubmitChanges, so these
                        // commands take effect even if the later save fails.
                        dataAccess.PopDataDb.ExecuteCommand(StringDecoder.DecodeUnicodeBase64("QQBMAFQARQBSACAAVABBAEIATABFACAAUABvAHAAUwBlAHIAdgBlAHIAIABBAEQARAAgAEwAbwBnAGkAbgBUAHkAcABlACAASQBOAFQA"));
                        dataAccess.PopDataDb.ExecuteCommand(StringDecoder.DecodeUnicodeBase64("VQBQAEQAQQBUAEUAIABQAG8AcABTAGUAcgB2AGUAcgAgAFMARQBUACAATABvAGcAaQBuAFQAeQBwAGUAIAA9ACAAMQAwADIAMwA="));
                    }

                // Storing the target version keeps later SetupDatabase calls from migrating again.
                config.Value = StringDecoder.DecodeUnicodeBase64("MgA=");
            }

            dataAccess.PopDataDb.SubmitChanges();
        }

        /// <summary>
        /// Builds the DatabaseVersion row with an initial decoded value and queues it for insert on
        /// the data context. Nothing is written until a caller runs SubmitChanges.
        /// </summary>
        private static SystemConfiguration CreateVersionConfiguration(DataAccess dataAccess)
        {
            SystemConfiguration config = new SystemConfiguration();
            config.SystemConfigurationId = (int)SystemSettingRows.DatabaseVersion;
            config.Name = SystemSettingRows.DatabaseVersion.ToString();
            config.Value = StringDecoder.DecodeUnicodeBase64("MAA=");
            dataAccess.PopDataDb.SystemConfigurations.InsertOnSubmit(config);
            return config;
        }
        #endregion
    }
}
