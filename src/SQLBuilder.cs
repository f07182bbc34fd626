using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Reflection;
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
	/// Builds the connection string from the settings and opens the connection. A failure is
	/// logged under the service's name, and the service goes on without the database.
	/// </summary>
	public static void OpenDatabase()
	{
		try
		{
			SQL_CONNECTION_STRING = String.Format("Data Source={0};Initial Catalog={1};User ID={2};Integrated Security={3};Persist Security Info={4}",
				dbserver, database, dbuser, dbisec, dbpsec);
			mySQLConnection = new SqlConnection(SQL_CONNECTION_STRING);
			mySQLConnection.Open();
		}
		catch(Exception e)
		{
			EventLog.WriteEntry("Radius Voice Accounting", CONNECTION_ERROR_MSG + "\n" + e.Message, EventLogEntryType.Error);
		}
	}
	/// <summary>
	/// Writes one call record as a row of the table VoIP_ACCTPAK, a column for each field.
	/// </summary>
	public static void InsertPacket(Radius_Decode.VoIP_ACCTPAK packet, EventLog log)
	{
		try
		{
			FieldInfo[] fields = typeof(Radius_Decode.VoIP_ACCTPAK).GetFields();
			String[] names = new String[fields.Length];
			SqlCommand myInsertCommand = new SqlCommand();
			for(int i = 0; i < fields.Length; i++)
			{
				names[i] = fields[i].Name;
				object value = fields[i].GetValue(packet);
				// SqlClient takes no UInt32 values, so those go as bigint.
				myInsertCommand.Parameters.AddWithValue("@" + names[i], value is uint ? (long)(uint) value : value ?? DBNull.Value);
			}
			myInsertCommand.CommandText = "INSERT INTO VoIP_ACCTPAK (" + String.Join(",", names) + ") VALUES (@" + String.Join(",@", names) + ")";
			myInsertCommand.Connection = mySQLConnection;
			myInsertCommand.ExecuteNonQuery();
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
