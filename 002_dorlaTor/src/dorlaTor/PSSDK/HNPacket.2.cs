/*
 * Gives component-style access to a native packet handle that this class does not create: callers
 * assign Handle, for example from an event argument. The properties then read and write that
 * packet through pssdknetlib. AllocatePacket, FreePacket and the checksum and header helpers work
 * on explicitly passed handles or buffers and do not touch Handle. Disposal never destroys the
 * packet, so whoever allocated it must free it.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace dorlaTor.PSSDK
{
	public class HNPacket : System.ComponentModel.Component
	{
		/// <summary>
		/// Borrowed handle; disposal never destroys it.
		/// </summary>
		unsafe private void* hPkt = null;
		public HNPacket(System.ComponentModel.IContainer container)
		{
			bool success = false;
			try
			{
				///
				/// Required for Windows.Forms Class Composition Designer support
				///
				container.Add(this);
				InitializeComponent();

				success = true;
			}
			finally
			{
				if (!success)
					base.Dispose(true);
			}
		}

		public HNPacket()
		{
			bool success = false;
			try 
			{
				///
				/// Required for Windows.Forms Class Composition Designer support
				///
				InitializeComponent();

				success = true;
			}
			finally
			{
				if (!success)
					base.Dispose(true);
			}
		}

		unsafe private void FreeResources()
		{
			if (components !=  null)
				components.Dispose();
		}

		/// <summary>
		///	Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		///	Required method for Designer support - do not modify
		///	the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

		[Browsable(false)]
		unsafe public bool IsValid
		{
			get
			{
				return hPkt != null;
			}
		}

		[Browsable(false)]
		unsafe public IntPtr Handle
		{
			get
			{
				return (IntPtr)hPkt;
			}
			set
			{
				// Replaces the handle without freeing the previous one.
				hPkt = value.ToPointer();
			}
		}

		[Browsable(false)]
		unsafe public HNNetAdapterType MediumType
		{
			get
			{
				return (HNNetAdapterType)pssdknetlib.PktGetMediumType(hPkt);
			}
			set
			{
				pssdknetlib.PktSetMediumType(hPkt, (uint)value);
			}
		}

		[Browsable(false)]
		unsafe public IntPtr UserData
		{
			get
			{
				return (IntPtr)pssdknetlib.PktGetUserData(hPkt);
			}
			set
			{
				pssdknetlib.PktSetUserData(hPkt, value.ToPointer());
			}
		}

		[Browsable(false)]
		unsafe public uint MaxPacketSize
		{
			get
			{
				return pssdknetlib.PktGetMaxPacketSize(hPkt);
			}
		}

		[Browsable(false)]
		unsafe public uint PacketSize
		{
			get
			{
				return pssdknetlib.PktGetPacketSize(hPkt);
			}
			set
			{
				pssdknetlib.PktSetPacketSize(hPkt, value);
			}
		}

		[Browsable(false)]
		unsafe public uint IncPacketSize
		{
			get
			{
				return pssdknetlib.PktGetIncPacketSize(hPkt);
			}
			set
			{
				pssdknetlib.PktSetIncPacketSize(hPkt, value);
			}
		}

		[Browsable(false)]
		unsafe public IntPtr PacketData
		{
			get
			{
				return (IntPtr)pssdknetlib.PktGetPacketData(hPkt);
			}
		}

		/// <summary>
		/// Write-only. It splits the 64-bit value into two 32-bit halves: 0x0000000500000007 gives
		/// dLo 7 and dHi 5.
		/// </summary>
		[Browsable(false)]
		unsafe public ulong Id
		{
			set
			{
				uint dLo, dHi;
				dLo = (uint)(value);
				dHi = (uint)(value >> 32);
				pssdknetlib.PktSetId(hPkt, dLo, dHi);
			}
		}

		[Browsable(false)]
		unsafe public long TimeStamp
		{
			// Write-only. The right shift is arithmetic, so -1 gives dLo 0xFFFFFFFF and dHi -1,
			// which reaches native code as 0xFFFFFFFF.
			set
			{
				uint dLo;
				int dHi;
				dLo = (uint)(value);
				dHi = (int)(value >> 32);
				pssdknetlib.PktSetTimeStamp(hPkt, dLo, (uint)dHi);
			}
		}

		unsafe public uint Mark
		{
			get
			{
				return pssdknetlib.PktGetMark(hPkt);
			}
			set
			{
				pssdknetlib.PktSetMark(hPkt, value);
			}
		}

		unsafe public IntPtr AllocatePacket(int MaxPacketSize)
		{
			// A negative size wraps when cast to uint; -1 becomes 4294967295.
			return (IntPtr)pssdknetlib.PktCreate((uint)(MaxPacketSize));
		}

		unsafe public PSSDKRES FreePacket(IntPtr hPacket)
		{
			return (PSSDKRES)pssdknetlib.PktDestroy(hPacket.ToPointer());
		}

		/// <summary>
		/// CopyToPacket and CopyFromPacket differ only in argument order. This one passes the given
		/// handle first and this packet second, and CopyFromPacket passes them the other way round.
		/// </summary>
		unsafe public uint CopyToPacket(IntPtr hPacket)
		{
			return pssdknetlib.PktCopyPacketToPacket(hPacket.ToPointer(), hPkt);
		}

		unsafe public uint CopyFromPacket(IntPtr hPacket)
		{
			return pssdknetlib.PktCopyPacketToPacket(hPkt, hPacket.ToPointer());
		}

		unsafe public short InetCheckSum(IntPtr pXData, uint Length)
		{
			// Keeps only the low 16 bits of the native result as a signed value, so 0xFFFF comes
			// back as -1.
			return (short)pssdknetlib.PktInetCheckSum(pXData.ToPointer(), Length);
		}

		unsafe public short TransportCheckSum(IntPtr pPacket, uint PacketLen, int Proto, uint SrcIP, uint DstIP)
		{
			return (short)pssdknetlib.PktTransportCheckSum(pPacket.ToPointer(), PacketLen, (uint)Proto, SrcIP, DstIP);
		}

		unsafe public PSSDKRES IPGenerate(IntPtr pPacket, uint PacketLen, uint Proto, uint SrcIP, uint DstIP)
		{
			return (PSSDKRES)pssdknetlib.PktIPGenerate(pPacket.ToPointer(), PacketLen, Proto, SrcIP, DstIP);
		}

		unsafe public PSSDKRES UDPGenerate(IntPtr pUDPPacket, uint PacketLen, ushort SrcPort, ushort DstPort)
		{
			return (PSSDKRES)pssdknetlib.PktUDPGenerate(pUDPPacket.ToPointer(), PacketLen, SrcPort, DstPort);
		}

		unsafe public PSSDKRES TCPGenerate(IntPtr pTCPPacket, ushort SrcPort, ushort DstPort, uint Seq, uint Ack, ushort Win)
		{
			return (PSSDKRES)pssdknetlib.PktTCPGenerate(pTCPPacket.ToPointer(), SrcPort, DstPort, Seq, Ack, Win);
		}

		/// <summary>
		/// Frees only the designer container; the native packet is left alone on both paths.
		/// </summary>
		unsafe protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					FreeResources();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
				base.Dispose(false);
		}
	}
}
