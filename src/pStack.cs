/*
 * Holds call records on one static Stack that is shared by every caller. The constructor must run
 * first and replaces the stack each time. AddPacket pushes, GetStack hands back the live stack
 * itself, and ClearStack empties it. Records come out newest first.
 */
using System;
using System.Collections;
using System.Diagnostics;
class pStack{
	public static Stack myStack;
	public pStack()
	{
		myStack = new Stack();
	}
	/// <summary>
	/// Exceptions, such as myStack still being null, are logged and swallowed.
	/// </summary>
	public static void AddPacket(Radius_Decode.VoIP_ACCTPAK packet, EventLog log)
	{
		try
		{
			myStack.Push(packet);
		}
		catch(Exception e)
		{
			string MyError = "pStack.cpp\n";
			MyError += String.Format("\nStackTrace ---\n{0}", e.StackTrace);
			MyError += String.Format("\nMessage ---\n{0}", e.Message);
			MyError += String.Format("\nSource ---\n{0}", e.Source);
			log.WriteEntry(MyError,EventLogEntryType.Error);
		}
	}
	/// <summary>
	/// The caller gets the shared instance, so changes it makes are seen by AddPacket and
	/// ClearStack.
	/// </summary>
	public static Stack GetStack(EventLog log)
	{
		try
		{
			return myStack;
		}
		catch(Exception e)
		{
			string MyError = "pStack.cpp\n";
			MyError += String.Format("\nStackTrace ---\n{0}", e.StackTrace);
			MyError += String.Format("\nMessage ---\n{0}", e.Message);
			MyError += String.Format("\nSource ---\n{0}", e.Source);
			log.WriteEntry(MyError,EventLogEntryType.Error);
		}
		return null;
	}
	public static void ClearStack(EventLog log)
	{
		try
		{
			myStack.Clear();
		}
		catch(Exception e)
		{
			string MyError = "pStack.cpp\n";
			MyError += String.Format("\nStackTrace ---\n{0}", e.StackTrace);
			MyError += String.Format("\nMessage ---\n{0}", e.Message);
			MyError += String.Format("\nSource ---\n{0}", e.Source);
			log.WriteEntry(MyError,EventLogEntryType.Error);
		}
	}
} //end class
