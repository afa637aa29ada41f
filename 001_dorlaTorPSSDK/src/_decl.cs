/*
 * Converts a BPF filter program between an in-memory instruction array and the byte image that an
 * HNUserFilter loads and saves, and declares the delegate types for the SDK's event callbacks.
 * Serialize and Deserialize share one little-endian layout: a 32-bit count, then for each
 * instruction a 16-bit code, two jump bytes and a 32-bit k. Several delegates take ref parameters
 * so that handlers can pass a value back to the code raising the event.
 */
using System;
using System.IO;

namespace dorlaTor.PSSDK
{
	/// <summary>
	/// Serialize acts only when CommandCount equals Instructions.Length. Deserialize fills both
	/// fields from the filter.
	/// </summary>
	public struct HNBPF_PROGRAMM
	{
		public uint CommandCount;
		public HNBPF_INSTRUCTION[] Instructions;
		
		public void Serialize(HNUserFilter BpfObj)
		{
			// A zero count, or a count that disagrees with the array, returns without calling the
			// filter, so no partial program is loaded.
			if(CommandCount == 0 || CommandCount != Instructions.Length) return;
			MemoryStream FilterStream = new MemoryStream();
			BinaryWriter Writer = new BinaryWriter(FilterStream);

			// Each instruction takes 8 bytes (2+1+1+4) after the 4-byte count, so two instructions
			// give 4+16=20 bytes.
			Writer.Write(CommandCount);
			for(int i=0; i<Instructions.Length; i++)
			{
				Writer.Write(Instructions[i].Code);
				Writer.Write(Instructions[i].jt);
				Writer.Write(Instructions[i].jf);
				Writer.Write(Instructions[i].k);
			}
			// GetBuffer may return an array longer than the written data, so the stream Length
			// tells the filter how many bytes are valid.
			BpfObj.LoadFromMemory(FilterStream.GetBuffer(), (int)FilterStream.Length);
		}

		public void Deserialize(HNUserFilter BpfObj)
		{
			int FilterSize = BpfObj.InstructionsCount;
			// An empty program leaves no instructions.
			if(FilterSize == 0) { CommandCount = 0; Instructions = new HNBPF_INSTRUCTION[0]; return; }

			Instructions = new HNBPF_INSTRUCTION[FilterSize];
			MemoryStream FilterStream = new MemoryStream();
			// SetLength zero-fills the stream up to the program's byte size, giving SaveToMemory a
			// buffer of that size to fill, while the position stays at 0 for the reader.
			FilterStream.SetLength(BpfObj.ProgrammSize);
			BpfObj.SaveToMemory(FilterStream.GetBuffer(), (int)FilterStream.Length);
			
			BinaryReader Reader = new BinaryReader(FilterStream);

			// The loop runs over InstructionsCount entries, not this header value, and reads each
			// field in the order Serialize wrote it.
			CommandCount = Reader.ReadUInt32();
			for(int i=0; i<Instructions.Length; i++)
			{
				Instructions[i].Code = Reader.ReadInt16();
				Instructions[i].jt = Reader.ReadByte();
				Instructions[i].jf = Reader.ReadByte();
				Instructions[i].k = Reader.ReadInt32();
			}
		}
	}

	// Event handlers
	public delegate void OnAsyncRequestEventHandler(object sender, IntPtr Key, NDIS.NDIS_REQUEST_TYPE RequestType, uint Oid, IntPtr pBuffer, uint BufferSize, uint BytesUsed, uint BytesNeeded, NDIS.NDIS_STATUS NdisStatus);
	public delegate void OnAsyncSendEventHandler(object sender, IntPtr Key, uint Count);
	/// <summary>
	/// This is the only delegate here with a return value, so the raiser receives the handler's
	/// bool.
	/// </summary>
	public delegate bool OnBPFAsmErrorEventHandler(object sender, HNBpfErrorType ErrType, PSSDKRES Err, int Line, int Pos);
	public delegate void OnClientDataEventHandler(object sender, IntPtr hTcpSession, IntPtr hPacket, IntPtr pData, uint DataSize);
	public delegate void OnConfigChangeEventHandler(object sender, IntPtr hConfig, HNAdapterConfigChange ChangeType);
	public delegate void OnConnectEventHandler(object sender, IntPtr ThParam, IntPtr hLBSession, IntPtr hLBHosts, HNLBDirection Direction);
	public delegate void OnDeleteItemsEventHandler(object sender);
	public delegate void OnDisconnectEventHandler(object sender, IntPtr ThParam, IntPtr hLBSession, HNLBDirection Direction);
	public delegate void OnFileCloseEventHandler(object sender, IntPtr ThParam, uint Result);
	public delegate void OnPacketReceiveEventHandler(object sender, IntPtr ThParam, IntPtr hPacket, IntPtr pPacketData, uint IncPacketSize);
	public delegate void OnPacketReturnEventHandler(object sender, IntPtr hPacket, HNTcpReturnReason Reason);
	public delegate void OnPacketsReceiveEventHandler(object sender, IntPtr ThParam, IntPtr[] hPacket, uint Count);
	public delegate void OnServerDataEventHandler(object sender, IntPtr hTcpSession, IntPtr hPacket, IntPtr pData, uint DataSize);
	/// <summary>
	/// Need is passed by reference so that the handler's choice reaches the caller.
	/// </summary>
	public delegate void OnSessionCloseEventHandler(object sender, IntPtr hTcpSession, ref bool Need);
	public delegate void OnSessionConnectEventHandler(object sender, IntPtr hTcpSession);
	public delegate void OnSessionCreateEventHandler(object sender, IntPtr hTcpSession, ref bool Need);
	public delegate void OnSessionDeleteEventHandler(object sender, IntPtr hTcpSession);
	public delegate void OnStateChangeEventHandler(object sender, HNNetAdapterStateChange State);
	public delegate void OnStatisticsEventHandler(object sender, HNStatisticsType StatisticsType, ref long pValue);
	public delegate void OnTcpPktReceiveEventHandler(object sender, IntPtr ThParam, IntPtr hLBSession, HNLBDirection Direction, int Pid, IntPtr hPacket, IntPtr pData, uint DataLength);
	/// <summary>
	/// ThParam is passed by reference so that the handler can set it for the caller.
	/// </summary>
	public delegate void OnThreadBeginEventHandler(object sender, ref IntPtr ThParam);
	public delegate void OnThreadEndEventHandler(object sender, IntPtr ThParam);
	public delegate void OnUdpPktReceiveEventHandler(object sender, IntPtr ThParam, IntPtr hLBHosts, HNLBDirection Direction, int Pid, IntPtr hPacket, IntPtr pData, uint DataLength);

}
