/*
 * Wraps one native pssdk.dll packet handle held in hPkt and exposes its medium type, user data,
 * sizes, 64-bit id, timestamp and mark as properties. Each of those properties reads or writes the
 * native packet on every access. AllocatePacket and FreePacket create and destroy native packets
 * but leave hPkt untouched. A caller therefore allocates a packet, assigns it to Handle, uses the
 * properties, and later frees the same handle. The checksum and header-generation methods work on
 * raw buffers passed in and never touch hPkt.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace dorlaTor.PSSDK
{
	public class HNPacket : System.ComponentModel.Component
	{
		#region Native API

		[DllImport("pssdk.dll", EntryPoint = "PktCreate")]
		private static extern IntPtr PktCreate(int MaxPacketSize);
		[DllImport("pssdk.dll", EntryPoint = "PktDestroy")]
		private static extern int PktDestroy(IntPtr hPkt);
		[DllImport("pssdk.dll", EntryPoint = "PktGetMediumType")]
		private static extern int PktGetMediumType(IntPtr hPkt);
		[DllImport("pssdk.dll", EntryPoint = "PktSetMediumType")]
		private static extern int PktSetMediumType(IntPtr hPkt, int MediumType);
		[DllImport("pssdk.dll", EntryPoint = "PktGetUserData")]
		private static extern IntPtr PktGetUserData(IntPtr hPkt);
		[DllImport("pssdk.dll", EntryPoint = "PktSetUserData")]
		private static extern IntPtr PktSetUserData(IntPtr hPkt, IntPtr UserData);
		[DllImport("pssdk.dll", EntryPoint = "PktGetId")]
		private static extern uint PktGetId(IntPtr hPkt, ref uint HiValue);
		[DllImport("pssdk.dll", EntryPoint = "PktSetId")]
		private static extern uint PktSetId(IntPtr hPkt, uint LowValue, uint HiValue);
		[DllImport("pssdk.dll", EntryPoint = "PktGetTimeStamp")]
		private static extern uint PktGetTimeStamp(IntPtr hPkt, ref int HiValue);
		[DllImport("pssdk.dll", EntryPoint = "PktSetTimeStamp")]
		private static extern uint PktSetTimeStamp(IntPtr hPkt, uint LowValue, int HiValue);
		[DllImport("pssdk.dll", EntryPoint = "PktGetMaxPacketSize")]
		private static extern uint PktGetMaxPacketSize(IntPtr hPkt);
		[DllImport("pssdk.dll", EntryPoint = "PktGetPacketSize")]
		private static extern uint PktGetPacketSize(IntPtr hPkt);
		[DllImport("pssdk.dll", EntryPoint = "PktSetPacketSize")]
		private static extern uint PktSetPacketSize(IntPtr hPkt, uint PacketSize);
		[DllImport("pssdk.dll", EntryPoint = "PktGetIncPacketSize")]
		private static extern uint PktGetIncPacketSize(IntPtr hPkt);
		[DllImport("pssdk.dll", EntryPoint = "PktSetIncPacketSize")]
		private static extern uint PktSetIncPacketSize(IntPtr hPkt, uint IncPacketSize);
		[DllImport("pssdk.dll", EntryPoint = "PktGetPacketData")]
		private static extern IntPtr PktGetPacketData(IntPtr hPkt);
		[DllImport("pssdk.dll", EntryPoint = "PktCopyPacketToPacket")]
		private static extern int PktCopyPacketToPacket(IntPtr hDstPkt, IntPtr hSrcPkt);
		[DllImport("pssdk.dll", EntryPoint = "PktInetCheckSum")]
		private static extern short PktInetCheckSum(IntPtr pXData, uint Length);
		[DllImport("pssdk.dll", EntryPoint = "PktTransportCheckSum")]
		private static extern short PktTransportCheckSum(IntPtr pPacket, int PacketLen, int Proto, int SrcIP, int DstIP);
		[DllImport("pssdk.dll", EntryPoint = "PktIPGenerate")]
		private static extern int PktIPGenerate(IntPtr pPacket, uint PacketLen, uint Proto, uint SrcIP, uint DstIP);
		[DllImport("pssdk.dll", EntryPoint = "PktUDPGenerate")]
		private static extern int PktUDPGenerate(IntPtr pUDPPacket, int PacketLen, short SrcPort, short DstPort);
		[DllImport("pssdk.dll", EntryPoint = "PktTCPGenerate")]
		private static extern int PktTCPGenerate(IntPtr pTCPPacket, short SrcPort, short DstPort, int Seq, int Ack, short Win);
		[DllImport("pssdk.dll", EntryPoint = "PktGetMark")]
		private static extern uint PktGetMark(IntPtr hPkt);
		[DllImport("pssdk.dll", EntryPoint = "PktSetMark")]
		private static extern uint PktSetMark(IntPtr hPkt, uint Mark);

		#endregion

		public HNPacket()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Stays zero until a caller assigns Handle, since no other member of this class writes it.
		/// </summary>
		private IntPtr hPkt = IntPtr.Zero;
		[Browsable(false)]
		public bool IsValid
		{
			get
			{
				// Tests only for a nonzero handle, so a handle already passed to FreePacket still
				// reads as valid.
				return(hPkt != IntPtr.Zero);
			}
		}
		[Browsable(false)]
		public IntPtr Handle
		{
			get
			{
				return(hPkt);
			}
			set
			{
				// Replaces the handle without destroying the previous one, so an old native packet
				// that is no longer needed must be freed separately with FreePacket.
				hPkt = value;
			}
		}

		#region Getters and Setters

		[Browsable(false)]
		public HNNetAdapterType MediumType
		{
			get
			{
				// The native int is cast to HNNetAdapterType without a range check, so a value
				// with no matching enum member comes through as that bare number.
				return((HNNetAdapterType)(PktGetMediumType(hPkt)));
			}
			set
			{
				PktSetMediumType(hPkt, (int) value);
			}
		}
		[Browsable(false)]
		public IntPtr UserData
		{
			get
			{
				return(PktGetUserData(hPkt));
			}
			set
			{
				PktSetUserData(hPkt, value);
			}
		}
		[Browsable(false)]
		public uint MaxPacketSize
		{
			get
			{
				return(PktGetMaxPacketSize(hPkt));
			}
		}
		[Browsable(false)]
		public uint PacketSize
		{
			get
			{
				return(PktGetPacketSize(hPkt));
			}
			set
			{
				PktSetPacketSize(hPkt, value);
			}
		}
		[Browsable(false)]
		public uint IncPacketSize
		{
			get
			{
				return(PktGetIncPacketSize(hPkt));
			}
			set
			{
				PktSetIncPacketSize(hPkt, value);
			}
		}
		[Browsable(false)]
		public IntPtr PacketData
		{
			get
			{
				return(PktGetPacketData(hPkt));
			}
		}
		[Browsable(false)]
		public ulong Id
		{
			get
			{
				uint LowValue, HiValue=0;
				// The native side splits the 64-bit id into two 32-bit halves: the low half is the
				// return value and the high half comes back through the ref argument.
				LowValue = PktGetId(hPkt, ref HiValue);
				// For example, HiValue 1 and LowValue 5 give (1 << 32) + 5 = 4294967301.
				return(((ulong)HiValue << 32) + LowValue);
			}
			set
			{
				// The cast keeps the low 32 bits and the shift yields the high 32, so 4294967301
				// splits back into 5 and 1.
				uint LowValue = (uint)value;
				uint HiValue = (uint)(value >> 32);
				PktSetId(hPkt, LowValue, HiValue);
			}
		}
		[Browsable(false)]
		public long TimeStamp
		{
			get
			{
				uint LowValue;
				int HiValue=0;
				LowValue = PktGetTimeStamp(hPkt, ref HiValue);
				// The high half is signed, so negative timestamps round-trip: -1 is set as
				// LowValue 4294967295 and HiValue -1, and the getter rebuilds it as (-1L << 32) +
				// 4294967295 = -1.
				return(((long)HiValue << 32) + LowValue);
			}
			set
			{
				uint LowValue = (uint)value;
				int HiValue = (int)(value >> 32);
				PktSetTimeStamp(hPkt, LowValue, HiValue);
			}
		}
		[Browsable(false)]
		public uint Mark
		{
			get
			{
				return(PktGetMark(hPkt));
			}
			set
			{
				PktSetMark(hPkt, value);
			}
		}

		#endregion

		#region Packets API

		public IntPtr AllocatePacket(int MaxPacketSize)
		{
			// Returns a new native handle without attaching it to this object; assign the result
			// to Handle before using the properties on it.
			return(PktCreate(MaxPacketSize));
		}

		public PSSDKRES FreePacket(IntPtr hPacket)
		{
			// Destroys whatever handle is passed, which may be this object's own Handle; hPkt is
			// not cleared, so IsValid stays true afterwards.
			return((PSSDKRES)(PktDestroy(hPacket)));
		}

		public int CopyToPacket(IntPtr hPacket)
		{
			// This object's packet is the source and hPacket is the destination; CopyFromPacket
			// passes the same two handles in the opposite order.
			return(PktCopyPacketToPacket(hPacket, hPkt));
		}

		public int CopyFromPacket(IntPtr hPacket)
		{
			return(PktCopyPacketToPacket(hPkt, hPacket));
		}

		public Int16 InetCheckSum(IntPtr pXData, uint Length)
		{
			return(PktInetCheckSum(pXData, Length));
		}

		public Int16 TransportCheckSum(IntPtr pPacket, int PacketLen, int Proto, int SrcIP, int DstIP)
		{
			return(PktTransportCheckSum(pPacket,
			    PacketLen, Proto, SrcIP, DstIP));
		}

		public int IPGenerate(IntPtr pPacket, uint PacketLen, uint Proto, uint SrcIP, uint DstIP)
		{
			return(PktIPGenerate(pPacket, PacketLen, Proto, SrcIP, DstIP));
		}

		/// <summary>
		/// The ports are Int16, so a port above 32767 needs an unchecked cast; for example,
		/// unchecked((short)50000) is -15536 and carries the same 16 bits.
		/// </summary>
		public int UDPGenerate(IntPtr pUDPPacket, int PacketLen, Int16 SrcPort, Int16 DstPort)
		{
			return(PktUDPGenerate(pUDPPacket, PacketLen, SrcPort, DstPort));
		}

		public int TCPGenerate(IntPtr pTCPPacket, Int16 SrcPort, Int16 DstPort,
		  int Seq, int Ack, Int16 Win)
		{
			return(PktTCPGenerate(pTCPPacket, SrcPort, DstPort, Seq, Ack, Win));
		}
		#endregion

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the designer container is released here; the native packet behind Handle is
			// never destroyed by Dispose, so its owner must call FreePacket.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
