using System;
using System.Text;
using System.Configuration.Install;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Security.Principal;
using System.Diagnostics;
using System.Security.Cryptography;
class Radius_Decode
{
	public class auth_hdr
	{
		public System.Byte code;
		public System.Byte id;
		public System.UInt16 length;
		public System.Byte[] vector;
		public System.Byte[] data;
	}
		
	public class VoIP_ACCTPAK
	{
		public string nasipaddress;
		public uint nasport;
		public uint nasporttype;
		public string username;
		public string calledstationid;
		public string callingstationid;
		public string accttype;
		public uint servicetype;
		public string h323gwid;
		public string h323incconfid;
		public string h323callorigin;
		public string h323calltype;
		public string h323setuptime;
		public string h323conntime;
		public string h323discontime;
		public string h323cause;
		public string h323remoteaddr;
		public string h323quality;
		public string h323confid;
		public string acctsessid;
		public uint acctino;
		public uint acctouto;
		public uint acctinp;
		public uint acctoutp;
		public uint acctsesstime;
		public uint acctdelaytime;
	}
	
	public class prop_attr
	{
		public int vendorid;
		public System.UInt16 vendortype;
		public System.UInt16 vendorlength;
		public string info;
	}

	public static int record = 0;
	public static ushort portnum;
	public static string secret;
	public static bool debug;
	public Int16 attribute;
	public Int16 attrlen;
	
	/// <summary>
	/// Sends a reply made of the 20-byte header only, with no attributes. Its authenticator is an
	/// MD5 hash over the reply header, the request's vector and the shared secret.
	/// </summary>
	public void send_reply(auth_hdr auth, Socket s, EndPoint senderRemote, EventLog log)
	{
		bool logEnabled = true;
		byte[] user_name = new Byte[16];
		user_name.Initialize();
		byte[] seed = new Byte[36];
		seed.Initialize();
		// This is the reply length: a header only, with no attributes.
		ushort zero = 20;

		MD5 md5 = new MD5CryptoServiceProvider(); // new crypto instance
		try
		{
			//construct accounting response
			//construct accounting response
			seed[0] =(byte) 5;                  // Accounting Response
			seed[1] = auth.id;                  // ID of the accounting request
			// Converts the length to network byte order, so 20 goes on the wire as 0x00 0x14.
			auth.length = (ushort) System.Net.IPAddress.HostToNetworkOrder((short)zero);
			Byte[] conv_2 = BitConverter.GetBytes(auth.length);
			Array.Copy(conv_2,0,seed,2,conv_2.Length);
			// The request vector fills bytes 4 to 19 for now and is hashed in that position.
			Array.Copy(auth.vector,0,seed,4,auth.vector.Length);
			if(debug == logEnabled){
				string MyError = String.Format("Sending Accounting-Response for {0} to {1}",Convert.ToString(auth.id),senderRemote);
				log.WriteEntry(MyError, EventLogEntryType.Information);
			}

			

			// The seed has room for 16 secret bytes after the 20-byte header. A longer secret
			// throws, so the failure is logged and no reply is sent.
			int secret_len = secret.Length;
			Byte[] secret_buf = Encoding.ASCII.GetBytes(secret);
			
			Array.Copy(secret_buf,0,seed,20,secret_buf.Length);
			// Hashes the header, the request vector and the secret together, for example 20 + 6
			// bytes for a six-character secret.
			Byte[] authenticator = md5.ComputeHash(seed, 0, (secret_len+20));
			Array.Copy(authenticator,0,seed,4,16);// replace the request vector with the authenticator
			Byte[] replybuf = new Byte[20];
			replybuf.Initialize();
			Byte[] buf = replybuf;
			// Only the header is sent. The secret bytes stay out of the packet.
			Array.Copy(seed,0,replybuf,0,20);
			s.SendTo(replybuf,senderRemote);
			user_name = null;
			authenticator = null;
			buf = null;
		}
		catch(Exception e)
		{
			string MyError = "Radius_Decode.cpp\n";
			MyError += String.Format("\nStackTrace ---\n{0}", e.StackTrace);
			MyError += String.Format("\nMessage ---\n{0}", e.Message);
			MyError += String.Format("\nSource ---\n{0}", e.Source);
			log.WriteEntry(MyError,EventLogEntryType.Error);
		}
	}
}
