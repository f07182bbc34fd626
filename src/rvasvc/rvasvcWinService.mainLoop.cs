using System;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;

namespace rvasvc {
	public partial class rvasvcWinService
	{
		static void Main()
		{
			ServiceBase.Run(new rvasvcWinService());
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			timer1 = new System.Timers.Timer(2000);
			timer1.Elapsed += new System.Timers.ElapsedEventHandler(timer1_Elapsed);
			this.ServiceName = "Radius Voice Accounting";
		}

		/// <summary>
		/// Reads the settings, sets up the shared stores, then queues and answers every
		/// Accounting-Request until OnStop sets stopping. The socket is polled once a second so
		/// that the flag is seen.
		/// </summary>
		private void mainLoop()
		{
			new config_reader();
			foreach (string key in ConfigurationManager.AppSettings)
				config_reader.Name[key] = ConfigurationManager.AppSettings[key];
			Radius_Decode.portnum = Convert.ToUInt16(config_reader.Name["portnum"]);
			Radius_Decode.secret = (string) config_reader.Name["secret"];
			Radius_Decode.debug = Convert.ToBoolean(config_reader.Name["debug"]);
			SQLBuilder.dbserver = (string) config_reader.Name["dbserver"];
			SQLBuilder.database = (string) config_reader.Name["database"];
			SQLBuilder.dbuser = (string) config_reader.Name["dbuser"];
			SQLBuilder.dbisec = Convert.ToBoolean(config_reader.Name["dbisec"]);
			SQLBuilder.dbpsec = Convert.ToBoolean(config_reader.Name["dbpsec"]);
			new pStack();
			new SQLBuilder();

			Radius_Decode decoder = new Radius_Decode();
			Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			s.Bind(new IPEndPoint(IPAddress.Any, Radius_Decode.portnum));
			while(!stopping)
			{
				if(!s.Poll(1000000, SelectMode.SelectRead))
					continue;
				byte[] buf = new byte[4096];
				EndPoint senderRemote = new IPEndPoint(IPAddress.Any, 0);
				s.ReceiveFrom(buf, ref senderRemote);
				try
				{
					Radius_Decode.auth_hdr auth = decoder.decode_hdr(buf);
					if(auth.code != 4)	// only Accounting-Requests are answered
						continue;
					lock(pStack.myStack)
						pStack.AddPacket(decoder.decode_acct(auth), EventLog);
					decoder.send_reply(auth, s, senderRemote, EventLog);
				}
				catch(Exception e)
				{
					string MyError = "rvasvcWinService.cpp\n";
					MyError += String.Format("\nStackTrace ---\n{0}", e.StackTrace);
					MyError += String.Format("\nMessage ---\n{0}", e.Message);
					MyError += String.Format("\nSource ---\n{0}", e.Source);
					EventLog.WriteEntry(MyError,EventLogEntryType.Error);
				}
			}
			s.Close();
		}

		/// <summary>
		/// Takes every queued record off the stack under the receiving thread's lock and writes
		/// each to the database. A tick before mainLoop has made the stack does nothing.
		/// </summary>
		private void timer1_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if(pStack.myStack == null || SQLBuilder.process)
				return;
			SQLBuilder.process = true;
			object[] packets;
			lock(pStack.myStack)
			{
				packets = pStack.GetStack(EventLog).ToArray();
				pStack.ClearStack(EventLog);
			}
			foreach(Radius_Decode.VoIP_ACCTPAK packet in packets)
				SQLBuilder.InsertPacket(packet, EventLog);
			SQLBuilder.process = false;
		}
	}
}
