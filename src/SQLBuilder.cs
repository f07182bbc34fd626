using System;
using System.Data.SqlClient;
using System.Diagnostics;
partial class SQLBuilder
{
	public static string SQL_CONNECTION_STRING;  //MSDE Connection String
	public static string CONNECTION_ERROR_MSG = "To run this Application, you must have SQL or MSDE Installed.";
	public static string database;
	public static bool dbisec;
	public static bool dbpsec;
	public static string dbuser ;
	public static string dbserver;
	public static SqlConnection mySQLConnection ;
	public static Boolean process ;

	/// <summary>
	/// Opening the connection here means the static members only work once an instance has been
	/// created.
	/// </summary>
	public SQLBuilder()
	{
		OpenDatabase(); //Open Database in SQL
		process = false;

	}
	/// <summary>
	/// Errors are written to the event log and not rethrown, so the caller cannot tell whether the
	/// table was dropped.
	/// </summary>
	public static void DropTable(String tblname,EventLog log)
	{
		try
			{
				String SQLString = "DROP TABLE ";
				// Doubling any closing bracket keeps a name containing "]" from ending the quoted
				// identifier early.
				SQLString = SQLString + "[" + tblname.Replace("]", "]]") + "]";
				SqlCommand myTableCommand = new SqlCommand(SQLString, mySQLConnection);
				myTableCommand.ExecuteNonQuery();					
			}
		catch(Exception e)
		{
			string MyError = "Database.cpp\n";
			MyError += String.Format("\nStackTrace ---\n{0}", e.StackTrace);
			MyError += String.Format("\nMessage ---\n{0}", e.Message);
			MyError += String.Format("\nSource ---\n{0}", e.Source);
			log.WriteEntry(MyError,EventLogEntryType.Error);
		}
	}
}
