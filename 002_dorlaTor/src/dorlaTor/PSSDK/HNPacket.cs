using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace dorlaTor.PSSDK
{
	/// <summary> 
	/// 	The HNPacket class represents the packet which is transferred from driver to PSISAPI.DLL
	/// and back from PSISAPI.DLL to the driver.
	/// </summary>
	public class HNPacket : System.ComponentModel.Component
	{
		public HNPacket(System.ComponentModel.IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			InitializeComponent();
		}

		/// <summary>
		/// hPkt stays null until Handle is set or assigned, so IsValid is false on a newly
		/// constructed object.
		/// </summary>
		public HNPacket()
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			InitializeComponent();
		}

		#region Component Designer generated code
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		private unsafe void CleanUp()
		{
			if (components != null)
			{
				components.Dispose();
			}
		}

		// Required designer variable.
		private System.ComponentModel.Container components = null;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
        
		#endregion

		// pointer to HNPacket structure
		private unsafe void* hPkt = null;

		#region Properties

		/// <summary>
		/// Check whether HNPacket object is valid.
		/// </summary>
		[Browsable(false)]
		public unsafe bool IsValid
		{
			get
			{
				return (hPkt != null)? true : false;
			}
		}

		/// <summary>
		/// Gets or sets the HNPacket handle value.
		/// </summary>
		[Browsable(false)]
		public unsafe IntPtr Handle
		{
			get
			{
				return (IntPtr)hPkt;
			}
			set
			{
				// Setting Handle does not take ownership. Dispose never frees hPkt, and only
				// FreePacket releases a packet.
				hPkt = value.ToPointer();
			}
		}

		/// <summary>
		/// Gets or sets the packet medium type.
		/// </summary>
		[Browsable(false)]
		public unsafe HNNetAdapterType MediumType
		{
			set
			{
				Module1.PktSetMediumType(hPkt, ((uint) value));
			}
			get
			{
				return (HNNetAdapterType)Module1.PktGetMediumType(hPkt);	
			}
		}

		/// <summary>
		/// Gets or sets the packet user defined data.
		/// </summary>
		[Browsable(false)]
		public unsafe IntPtr UserData
		{
			set
			{
				Module1.PktSetUserData(hPkt, value.ToPointer());
			}
			get
			{
				return (IntPtr)Module1.PktGetUserData(hPkt);	
			}
		}

		/// <summary>
		/// Gets the maximum packet size in octets.
		/// </summary>
		[Browsable(false)]
		public unsafe uint MaxPacketSize
		{
			get
			{
				return Module1.PktGetMaxPacketSize(hPkt);
			}
		}

		/// <summary>
		/// Gets or sets the packet size in octets.
		/// </summary>
		[Browsable(false)]
		public unsafe uint PacketSize
		{
			set
			{
				Module1.PktSetPacketSize(hPkt, value);
			}
			get
			{
				return Module1.PktGetPacketSize(hPkt);
			}
		}

		/// <summary>
		/// Gets or sets the incoming packet size in octets.
		/// </summary>
		[Browsable(false)]
		public unsafe uint IncPacketSize
		{
			set
			{
				Module1.PktSetIncPacketSize(hPkt, value);
			}
			get
			{
				return Module1.PktGetIncPacketSize(hPkt);
			}
		}

		/// <summary>
		/// Gets the pointer to packet data buffer.
		/// </summary>
		[Browsable(false)]
		public unsafe IntPtr PacketData
		{
			get
			{
				return (IntPtr)Module1.PktGetPacketData(hPkt);
			}
		}

		/// <summary>
		/// Gets or sets the user identifier of the packet.
		/// </summary>
		[Browsable(false)]
		public unsafe ulong Id
		{
			set
			{
				uint	LowId, HighId;

				// The 64-bit id is sent as two 32-bit halves, low first. For example,
				// 0x0000000500000003 gives LowId 3 and HighId 5.
				LowId = (uint) value;	HighId = (uint) (value >> 32);

				Module1.PktSetId(hPkt, LowId, HighId);
			}
		}

		/// <summary>
		/// Put the hight precision timestamp in the packet.
		/// </summary>
		[Browsable(false)]
		public unsafe long TimeStamp
		{
			set
			{
				uint	LowTimeStamp, HighTimeStamp;

				// The long is shifted arithmetically, so a negative value carries its sign bits
				// into the high half. For example, -1 gives 0xFFFFFFFF for both halves.
				LowTimeStamp = (uint) value;	HighTimeStamp = (uint) (value >> 32);

				Module1.PktSetTimeStamp(hPkt, LowTimeStamp, HighTimeStamp);
			}
		}

		/// <summary>
		/// Gets or sets the loopback mark.
		/// </summary>
		public unsafe uint Mark
		{
			get
			{
				return	Module1.PktGetMark(hPkt);
			}
			set
			{
				Module1.PktSetMark(hPkt, value);
			}
		}
		#endregion

		#region Public Functions

		/// <summary>
		/// Allocate a new HNPacket.
		/// </summary>
		/// <remarks>
		/// 	<para>After usage HNPacket should be freed by HNPacket.FreePacket method. In
		/// case on failure to deallocate HNPacket it will leak.</para>
		/// </remarks>
		/// <param name="MaxPacketSize">
		/// 	<para>The maximum packet size for allocated packet.</para>
		/// </param>
		/// <seealso cref='dorlaTor.PSSDK.HNPacket.FreePacket'>
		/// HNPacket.FreePacket
		/// </seealso>
		public unsafe IntPtr AllocatePacket(int MaxPacketSize)
		{
			// The new handle is returned, not stored in Handle. The int is cast to uint unchecked,
			// so -1 becomes 4294967295.
			return (IntPtr)Module1.PktCreate((uint)(MaxPacketSize));
		}

		/// <summary>
		/// Free a previously allocated HNPacket.
		/// </summary>
		/// <param name="hPacket">
		/// 	<para>The handle of the HNPacket.</para>
		/// </param>
		public unsafe PSSDKRES FreePacket(IntPtr hPacket)
		{
			// This frees whatever handle is passed, not necessarily this object's own. If hPacket
			// equals Handle, Handle still holds the old pointer afterwards.
			return (PSSDKRES)Module1.PktDestroy(hPacket.ToPointer());
		}

		/// <summary>
		/// Copy data from the current HNPacket to the external HNPacket.
		/// </summary>
		/// <param name="hPacket">
		///		<para>The handle of the HNPacket.</para>
		/// </param>
		public unsafe uint CopyToPacket(IntPtr hPacket)
		{
			// PktCopyPacketToPacket takes the destination first and the source second. Here the
			// external packet is the destination; CopyFromPacket swaps the two arguments.
			return (uint) Module1.PktCopyPacketToPacket(hPacket.ToPointer(), hPkt);
		}

		/// <summary>
		/// Copy data from the external HNPacket to the current HNPacket object.
		/// </summary>
		/// <param name="hPacket">
		///		<para>The handle of the HNPacket.</para>
		/// </param>
		public unsafe uint CopyFromPacket(IntPtr hPacket)
		{
			return (uint) Module1.PktCopyPacketToPacket(hPkt, hPacket.ToPointer());
		}

		/// <summary>
		/// Calculate checksum for an array of data.
		/// </summary>
		public unsafe short InetCheckSum(IntPtr pXData, uint Length)
		{
			// The checksum is narrowed to short, so results above 32767 read as negative. For
			// example, 0xFFFF is returned as -1.
			return (short) Module1.PktInetCheckSum(pXData.ToPointer(), Length);
		}

		/// <summary>
		/// Calculate checksum for an array of data.
		/// </summary>
		public unsafe short TransportCheckSum(IntPtr pPacket, uint PacketLen, int Proto, uint SrcIP, uint DstIP)
		{
			// Proto is cast from int to uint unchecked, and the result is narrowed to short as in
			// InetCheckSum.
			return (short) Module1.PktTransportCheckSum(pPacket.ToPointer(), PacketLen, (uint) Proto, SrcIP, DstIP);
		}

		/// <summary>
		/// Fill all the fields of IP header.
		/// </summary>
		public unsafe PSSDKRES IPGenerate(IntPtr pPacket, uint PacketLen, uint Proto, uint SrcIP, uint DstIP)
		{
			return (PSSDKRES) Module1.PktIPGenerate(pPacket.ToPointer(), PacketLen, Proto, SrcIP, DstIP);
		}

		/// <summary>
		/// Fill UDP packet header.
		/// </summary>
		public unsafe PSSDKRES UDPGenerate(IntPtr pUDPPacket, uint PacketLen, ushort SrcPort, ushort DstPort)
		{
			return (PSSDKRES) Module1.PktUDPGenerate(pUDPPacket.ToPointer(), PacketLen, SrcPort, DstPort);
		}

		/// <summary>
		/// Fill TCP packet header.
		/// </summary>
		public unsafe PSSDKRES TCPGenerate(IntPtr pTCPPacket, ushort SrcPort, ushort DstPort, uint Seq, uint Ack, ushort Win)
		{
			return (PSSDKRES) Module1.PktTCPGenerate(pTCPPacket.ToPointer(), SrcPort, DstPort, Seq, Ack, Win);
		}
		#endregion

		// destructor
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]// .NET 4.0 for 2.0 environment
		protected override void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
		{
			// Disposing releases only the designer components. A packet from AllocatePacket must
			// still be freed with FreePacket.
			if (disposing) 
			{
				try 
				{
					//
					// Clear itself
					//
					CleanUp();
				}
				finally 
				{
					base.Dispose(disposing);
				}
			}
			else
				base.Dispose(disposing);
		}
	}
}
