/*
 * Tests the data layer on a fresh database. Setup creates the state file, saved rows come back
 * through a new DataAccess, and setup restores a deleted configuration row. A second test covers
 * version comparison.
 */
using System;
using System.IO;
using System.Linq;
using Pop3Library;
using RalleNix.Pop3.Data;
using Xunit;

public class DataTests
{
	[Fact]
	public void DatabaseIsSetUpAnswersFromTheStoreAndUpgrades()
	{
		// A new random DataDirectory, against which the connection resolves |DataDirectory|, so
		// each run starts with no database.
		AppDomain.CurrentDomain.SetData("DataDirectory", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
		DataAccess dataAccess = new DataAccess();
		DatabaseUtilities.SetupDatabase(dataAccess);
		Assert.True(File.Exists(dataAccess.PopStateDb.Connection.Database));
		DateTime date = DateTime.Now;
		foreach (int seconds in new int[] { 0, 1 })
			dataAccess.PopStateDb.Messages.InsertOnSubmit(new Message { PopInfoId = 1, MessageId = seconds.ToString(), LastFoundDate = date.AddSeconds(seconds) });
		dataAccess.PopDataDb.PopMailboxes.InsertOnSubmit(new PopInfo { Description = "box" });
		dataAccess.SaveStateChanges();
		dataAccess.SaveDataChanges();
		dataAccess = new DataAccess();
		Assert.Null(dataAccess.GetMessage(1, "2"));
		// Message "0" is dated exactly at the cutoff and "1" a second later, so only "0" counts as
		// missing.
		Assert.Equal("0", dataAccess.GetMissingMessages(1, date).Single().MessageId);
		Assert.Equal(1, dataAccess.GetPopInfo("box").Single().PopInfoId);

		SystemConfiguration version = dataAccess.GetConfiguration(3);
		dataAccess.PopDataDb.SystemConfigurations.DeleteOnSubmit(version);
		dataAccess.SaveDataChanges();
		// Setup on a fresh DataAccess must put the deleted row back with the same value.
		DatabaseUtilities.SetupDatabase(new DataAccess());
		Assert.Equal(version.Value, new DataAccess().GetConfiguration(3).Value);
	}

	[Fact]
	public void CompareVersionsComparesNumbersPartByPart()
	{
		Assert.True(Utilities.CompareVersions("1.9", "1.10") < 0);
		Assert.Equal(0, Utilities.CompareVersions("2", "2.0"));
		Assert.True(Utilities.CompareVersions("2.0.1", "2") > 0);
	}
}
