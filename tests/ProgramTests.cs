/*
 * Runs the built program under mono as its own process against local POP3 and SMTP servers. It
 * checks exit codes, delivered files, event log entries and the state database. xUnit makes a new
 * instance per test, so each test starts its own dovecot and aiosmtpd, with received mail stored
 * under _folder/smtp, and Dispose kills both. Install fills a maildir, copies this folder's files
 * into a new program folder, runs the program once and adds rows with sqlite3.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The program in a copy of its folder, with dovecot (any user, password "secret") and aiosmtpd.
public class ProgramTests : IDisposable
{
	readonly string _folder = NewFolder();
	readonly Process _pop3, _smtp;

	public ProgramTests()
	{
		// Mail is kept as a maildir under _folder/<user> and read as uid 65534, which is why
		// Install hands each user folder to that uid.
		File.WriteAllText(_folder + "/dovecot.conf", "protocols = pop3\nlisten = 127.0.0.1\nssl = no\nbase_dir = " + _folder + "/run\nmail_location = maildir:"
			+ _folder + "/%u\npassdb {\ndriver = static\nargs = password=secret\n}\nuserdb {\ndriver = static\nargs = uid=65534 gid=65534\n}\n"
			+ "service pop3-login {\ninet_listener pop3 {\nport = 10110\n}\n}\n");
		_pop3 = Process.Start("/usr/sbin/dovecot", "-F -c " + _folder + "/dovecot.conf");
		_smtp = Process.Start("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:10025 -c aiosmtpd.handlers.Mailbox " + _folder + "/smtp");
	}

	public void Dispose()
	{
		_pop3.Kill();
		_smtp.Kill();
	}

	static string NewFolder()
	{
		return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
	}

	static Process Run(string folder, string fileName, string arguments)
	{
		ProcessStartInfo start = new ProcessStartInfo(fileName, arguments);
		start.WorkingDirectory = folder;
		start.UseShellExecute = false;
		start.RedirectStandardOutput = true;
		// Makes Mono's EventLog write entries as files under Data/events in the program folder,
		// where ReportsFailures looks for them.
		start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:Data/events";
		Process process = Process.Start(start);
		process.WaitForExit();
		return process;
	}

	static int Start(string program)
	{
		return Run(program, "mono", "RalleNixPop3.exe").ExitCode;
	}

	string Install(string user, int messages, string destination, string mailboxes)
	{
		Directory.CreateDirectory(_folder + "/" + user + "/new");
		for (int index = 0; index < messages; index++)
			File.WriteAllText(_folder + "/" + user + "/new/" + index, "From: from@example.com\r\n\r\n" + index);
		Run(_folder, "chown", "-R 65534 " + user);
		string program = NewFolder();
		foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
			File.Copy(file, Path.Combine(program, Path.GetFileName(file)));
		// This first run creates the database files that sqlite3 then fills; its exit code is
		// ignored.
		Start(program);
		Run(program, "sqlite3", "Data/STPopData.sdf \"INSERT INTO PopServer VALUES (1, '127.0.0.1', 10110); INSERT INTO DestinationServer VALUES (1, "
			+ destination + "); INSERT INTO PopInfo VALUES " + mailboxes + "\"");
		Directory.CreateDirectory(program + "/pickup");
		Directory.CreateDirectory(program + "/archive");
		return program;
	}

	[Fact]
	public void DeliversNewMailOverSmtpOnce()
	{
		string program = Install("box", 2, "'127.0.0.1', 10025, 5000, NULL, NULL, NULL, NULL, 'None'", "(1, 1, 1, 'box', 'box', 'secret', 'to@example.com')");
		Assert.Equal(0, Start(program));
		Assert.Equal(0, Start(program));
		// Dovecot has moved the read messages to cur. Deleting message 0 there makes the third run
		// drop its row, leaving 2 mails sent and 1 row.
		File.Delete(Directory.GetFiles(_folder + "/box/cur", "0*")[0]);
		Assert.Equal(0, Start(program));
		Assert.Equal(2, Directory.GetFiles(_folder + "/smtp/new").Length);
		Assert.Equal("1", Run(program, "sqlite3", "Data/STPopState.sdf \"SELECT COUNT(*) FROM Message\"").StandardOutput.ReadToEnd().Trim());
	}

	[Fact]
	// A mailbox fails, the other writes to a pickup folder with a copy in the archive; then the program fails.
	public void ReportsFailures()
	{
		string program = Install("good", 1, "NULL, 0, 0, 'pickup', 'archive', NULL, NULL, NULL",
			"(1, 1, 1, 'bad', 'bad', 'wrong', 'to@example.com'), (2, 1, 1, 'good', 'good', 'secret', 'to@example.com')");
		Assert.Equal(1, Start(program));
		Assert.Contains("bad: ", File.ReadAllText(Directory.GetFiles(program + "/Data/events", "*", SearchOption.AllDirectories)[0]));
		Assert.Single(Directory.GetFiles(program + "/pickup"));
		Assert.Single(Directory.GetFiles(program + "/archive"));

		Directory.Delete(program + "/Data", true);
		File.WriteAllText(program + "/Data", "");
		// With Data an empty file instead of a folder, the databases can't be set up. The program
		// must then exit with 100 and name Data in PopLog.txt.
		Assert.Equal(100, Start(program));
		Assert.Contains("Data", File.ReadAllText(program + "/PopLog.txt"));
	}
}
