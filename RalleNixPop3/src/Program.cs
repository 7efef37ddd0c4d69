/*
 * Runs one POP3 account update and turns its result, or any exception that escapes, into the
 * process exit code.
 */
using System;

namespace RalleNix.Pop3
{
  class Program
  {
    static int Main(string[] args)
    {
      try
      {
        var library = new Pop3Library();
        bool success = library.UpdateAccounts();
        // Exit with success => code 0
        //      w/ failure => code 1
        return success ? 0 : 1;
      }
      catch(Exception error)
      {
        Pop3Library.WriteApplicationEvent(error.Message, System.Diagnostics.EventLogEntryType.Error);
        // The path is relative, so PopLog.txt resolves against the current working directory and
        // is created if absent.
        System.IO.File.AppendAllText("PopLog.txt", error.Message + Environment.NewLine);
        // Exit with error => code 100
        return 100;
      }
    }
  }
}
