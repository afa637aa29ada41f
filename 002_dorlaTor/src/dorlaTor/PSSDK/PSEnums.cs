/*
 * Defines enumerations whose numeric values are passed to and from the native library through
 * casts, so each value must match the native side exactly.
 */
namespace dorlaTor.PSSDK
{
	/// <summary>
	/// -1 marks an unknown direction, alongside the two known values 0 and 1.
	/// </summary>
	public enum HNLBDirection : int
	{
		ldL2R = 0,
		ldR2L = 1,

		ldUnknown = -1
	}

	public enum HNLBAddrType : int
	{
		latIPv4 = 0,
		latIPv6 = 1,

		latUnknown = -1
	}

	public enum HNLBPortFilter : int
	{
		lpfLocal  = 0,
		lpfRemote = 1,
		lpfAny	  = 2
	}

	/// <summary>
	/// Berkeley Packet Filter opcode parts, combined with bitwise OR: the class sits in the low
	/// three bits, and size, mode or operation in higher bits. Values repeat across groups, for
	/// example BPF_B and BPF_SUB are both 0x10, so a value means something only next to its class.
	/// BPF_LD|BPF_H|BPF_ABS gives 0x00|0x08|0x20 = 0x28.
	/// </summary>
	public enum HNBpfInst : int
	{
        BPF_LD  = 0x00,
        BPF_LDX = 0x01,
        BPF_ST  = 0x02,
        BPF_STX = 0x03,
        BPF_ALU = 0x04,
        BPF_JMP = 0x05,
        BPF_RET = 0x06,
        BPF_MISC= 0x07,

/* ld/ldx fields */
        BPF_W   = 0x00,
        BPF_H   = 0x08,
        BPF_B   = 0x10,

        BPF_IMM = 0x00,
        BPF_ABS = 0x20,
        BPF_IND = 0x40,
        BPF_MEM = 0x60,
        BPF_LEN = 0x80,
        BPF_MSH = 0xa0,

/* alu/jmp fields */
        BPF_ADD = 0x00,
        BPF_SUB = 0x10,
        BPF_MUL = 0x20,
        BPF_DIV = 0x30,
        BPF_OR  = 0x40,
        BPF_AND = 0x50,
        BPF_LSH = 0x60,
        BPF_RSH = 0x70,
        BPF_NEG = 0x80,

        BPF_JA  = 0x00,
        BPF_JEQ = 0x10,
        BPF_JGT = 0x20,
        BPF_JGE = 0x30,
        BPF_JSET= 0x40,

        BPF_K   = 0x00,
        BPF_X   = 0x08,
		BPF_A   = 0x10,

		/* misc BPF_MISC */
		BPF_TAX = 0x00,
		BPF_TXA = 0x80,
		BPF_HTONL = 0x10,
		BPF_HTONS = 0x20,
		/// <summary>
		/// At 0x100 this lies above the eight-bit range used by the other values.
		/// </summary>
		BPF_MARK= 0x100
	}

	public enum HNBpfErrorType : int
	{
		betBpfWarning	= 0,
		betBpfError		= 1
	}

	public enum HNMacFilter : int
	{
		/// <summary>
		/// Each nonzero value is a distinct bit, and 0 means no filter.
		/// </summary>
		mfEmpty			= 0,
		mfBroadcast		= 1,
		mfOwnerRecv     = 2,
		mfOwnerAll      = 4,
		mfAll			= 8
	}

	public enum HNAdapterConfigChange : int
	{
		/// <summary>
		/// Each kind of change has its own bit, from 0x01 through 0x20.
		/// </summary>
		acIpChange			= 0x01,
		acIpDhcpChange		= 0x02,
		acIpGatewayChange	= 0x04,
		acIpDnsChange		= 0x08,
		acZeroBroadcastState= 0x10,
		acDhcpState			= 0x20,
		/// <summary>
		/// 0xFFF sets the twelve low bits, covering every change bit above, while acDelete is 0.
		/// </summary>
		acCreate			= 0xFFF,
		acDelete			= 0
	}

	public enum HNCapFormat : int
	{
		cfTcpdump = 0
	}
}
