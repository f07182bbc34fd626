/*
 * Decodes RADIUS accounting datagrams into call records and answers them. decode_hdr splits a raw
 * buffer into the 20-byte header and the attribute bytes. decode_acct walks those attributes into
 * a VoIP_ACCTPAK, reading Cisco vendor attributes into the H.323 fields. It keeps its cursor in
 * the instance fields attribute and attrlen. send_reply builds an attribute-free
 * Accounting-Response whose authenticator is MD5 over the reply header, the request vector and the
 * static secret. The secret must therefore be set first.
 */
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
	/// <summary>
	/// Header as decoded; length is in host order and data holds length-20 bytes.
	/// </summary>
	public class auth_hdr
	{
		public System.Byte code;
		public System.Byte id;
		public System.UInt16 length;
		public System.Byte[] vector;
		public System.Byte[] data;
	}
		
	/// <summary>
	/// One call record; fields whose attribute never arrives stay null or 0, and
	/// SQLBuilder.InsertPacket turns every public field into a column of the same name.
	/// </summary>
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
	/// <summary>
	/// Its ASCII bytes are hashed after the 20-byte header, so it must be non-null before any
	/// reply.
	/// </summary>
	public static string secret;
	public static bool debug;
	/// <summary>
	/// Written by decode_acct on every step, attrlen being how far the walk advances.
	/// </summary>
	public Int16 attribute;
	public Int16 attrlen;
	/// <summary>
	/// Indexed by the Acct-Status-Type value; values 9 and above are written as their number.
	/// </summary>
	static string[] acct_names = {"0","Start","Stop","Interim-Update","4","5","6","Accounting-On","Accounting-Off"};

	/// <summary>
	/// Splits a datagram into the header fields and the attribute data up to the header's length.
	/// </summary>
	public auth_hdr decode_hdr(byte[] buf)
	{
		auth_hdr auth = new auth_hdr();
		auth.code = buf[0];
		auth.id = buf[1];
		// Bytes 2 and 3 are big-endian, so 0x00 0x26 gives 38.
		auth.length = (ushort) IPAddress.NetworkToHostOrder(BitConverter.ToInt16(buf,2));
		auth.vector = new Byte[16];
		Array.Copy(buf,4,auth.vector,0,16);
		// A length under 20 makes the size negative and throws, and a length past the buffer makes
		// the copy throw; neither is caught here.
		auth.data = new Byte[auth.length-20];
		Array.Copy(buf,20,auth.data,0,auth.data.Length);
		return auth;
	}

	/// <summary>
	/// Walks the attributes of an Accounting-Request into a new call record. The walk ends at an
	/// attribute shorter than 2 bytes or one that runs past the data.
	/// </summary>
	public VoIP_ACCTPAK decode_acct(auth_hdr auth)
	{
		VoIP_ACCTPAK pak = new VoIP_ACCTPAK();
		byte[] d = auth.data;
		// An attribute at offset 0 with length 6 puts the next one at offset 6.
		for(int i = 0; i+2 <= d.Length; i += attrlen)
		{
			attribute = d[i];
			attrlen = d[i+1];
			// Without this, a length of 0 would never advance i and the loop would not end.
			if(attrlen < 2 || i+attrlen > d.Length)
				break;
			string text = Encoding.UTF8.GetString(d,i+2,attrlen-2);
			// The first four value bytes, big-endian, when there are at least four: 00 00 00 02
			// gives 2.
			uint val = attrlen >= 6 ? (uint) IPAddress.NetworkToHostOrder(BitConverter.ToInt32(d,i+2)) : 0;
			switch(attribute)
			{
				case 1: pak.username = text; break;
				case 4: pak.nasipaddress = String.Format("{0}.{1}.{2}.{3}",d[i+2],d[i+3],d[i+4],d[i+5]); break;
				case 5: pak.nasport = val; break;
				case 6: pak.servicetype = val; break;
				case 30: pak.calledstationid = text; break;
				case 31: pak.callingstationid = text; break;
				// A value of 2 gives "Stop", and 10 gives "10".
				case 40: pak.accttype = val < acct_names.Length ? acct_names[val] : Convert.ToString(val); break;
				case 41: pak.acctdelaytime = val; break;
				case 42: pak.acctino = val; break;
				case 43: pak.acctouto = val; break;
				case 44: pak.acctsessid = text; break;
				case 46: pak.acctsesstime = val; break;
				case 47: pak.acctinp = val; break;
				case 48: pak.acctoutp = val; break;
				case 61: pak.nasporttype = val; break;
				// Value layout is a 4-byte vendor id (already in val), a type byte, a length byte,
				// then length-2 bytes of text.
				case 26:
					prop_attr prop = new prop_attr();
					prop.vendorid = (int) val;
					prop.vendortype = d[i+6];
					prop.vendorlength = d[i+7];
					prop.info = Encoding.UTF8.GetString(d,i+8,prop.vendorlength-2);
					if(prop.vendorid != 9)	// Cisco
						break;
					// Cisco sends "name=value"; the part after the first '=' is kept.
					string info = prop.info.Substring(prop.info.IndexOf('=')+1);
					// When info has no '=', IndexOf gives -1 and the whole string is kept; vendor
					// types not listed are dropped.
					switch(prop.vendortype)
					{
						case 23: pak.h323remoteaddr = info; break;
						case 24: pak.h323confid = info; break;
						case 25: pak.h323setuptime = info; break;
						case 26: pak.h323callorigin = info; break;
						case 27: pak.h323calltype = info; break;
						case 28: pak.h323conntime = info; break;
						case 29: pak.h323discontime = info; break;
						case 30: pak.h323cause = info; break;
						case 31: pak.h323quality = info; break;
						case 33: pak.h323gwid = info; break;
						case 35: pak.h323incconfid = info; break;
					}
					break;
			}
		}
		return pak;
	}
	
	public void send_reply(auth_hdr auth, Socket s, EndPoint senderRemote, EventLog log)
	{
		// Holds the 20-byte reply header followed by the secret, as one input to MD5.
		byte[] seed = new Byte[20+secret.Length];
		seed.Initialize();
		// The reply carries no attributes, so it is just the header.
		ushort reply_len = 20;

		MD5 md5 = new MD5CryptoServiceProvider(); // new crypto instance
		try
		{
			//construct accounting response
			seed[0] = 5;                        // Accounting Response
			seed[1] = auth.id;                  // ID of the accounting request
			// This overwrites the caller's auth.length, so the header no longer holds the request
			// length afterwards.
			auth.length = (ushort) System.Net.IPAddress.HostToNetworkOrder((short)reply_len);
			Byte[] length_bytes = BitConverter.GetBytes(auth.length);
			// The network-ordered value gives bytes 2 and 3 big-endian: 20 becomes 00 14.
			Array.Copy(length_bytes,0,seed,2,length_bytes.Length);
			// The request's vector sits in the authenticator slot while the hash is taken.
			Array.Copy(auth.vector,0,seed,4,auth.vector.Length);
			if(debug){
				string MyMessage = String.Format("Sending Accounting-Response for {0} to {1}",Convert.ToString(auth.id),senderRemote);
				log.WriteEntry(MyMessage, EventLogEntryType.Information);
			}

			

			int secret_len = secret.Length;
			Byte[] secret_buf = Encoding.ASCII.GetBytes(secret);
			
			Array.Copy(secret_buf,0,seed,20,secret_buf.Length);
			// The hash covers header, request vector and secret.
			Byte[] authenticator = md5.ComputeHash(seed, 0, (secret_len+20));
			Array.Copy(authenticator,0,seed,4,16);// replace the request vector with the authenticator
			Byte[] replybuf = new Byte[reply_len];
			replybuf.Initialize();
			// Only the first 20 bytes go out, so the secret never leaves.
			Array.Copy(seed,0,replybuf,0,reply_len);
			s.SendTo(replybuf,senderRemote);
		}
		catch(Exception e)
		{
			// Failures are logged rather than thrown, so the caller goes on to the next datagram.
			string MyError = "Radius_Decode.cpp\n";
			MyError += String.Format("\nStackTrace ---\n{0}", e.StackTrace);
			MyError += String.Format("\nMessage ---\n{0}", e.Message);
			MyError += String.Format("\nSource ---\n{0}", e.Source);
			log.WriteEntry(MyError,EventLogEntryType.Error);
		}
	}
}
