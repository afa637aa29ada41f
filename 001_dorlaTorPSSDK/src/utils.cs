using System.Windows.Forms;

namespace dorlaTor.PSSDK
{
	public class HNUtils
	{
		/// <summary>
		/// Shows a modal box with readable text for a result code and blocks until OK is pressed.
		/// HNERR_OK also produces a box.
		/// </summary>
		public static void HNGetErrorBox(PSSDKRES Err)
		{
			string Caption = string.Empty;
			string Message = string.Empty;

			// HNERR_FLT_BAD_LEN, HNERR_BPF_ERROR and HNERR_OPEN_FILE share a value with another
			// name. A value can appear in only one case label, so a case for one of those names
			// would not compile, and the listed name covers both.
			switch(Err)
			{
				case PSSDKRES.HNERR_OK:						Message = "No errors"; break;
				case PSSDKRES.HNERR_WRONG_OS:				Message = "Non supported OS version"; break;
				case PSSDKRES.HNERR_CONFIG_NOT_DEFINED:		Message = "Adapter config were not defined"; break;
				case PSSDKRES.HNERR_REG_OPEN_ERROR:			Message = "Registry key open error"; break;
				case PSSDKRES.HNERR_ADDR_ERR:				Message = "Address access error"; break;
				case PSSDKRES.HNERR_SIZE_ERR:				Message = "Bad buffer size"; break;
				case PSSDKRES.HNERR_COUNT_ERR:				Message = "Bad packets count"; break;
				case PSSDKRES.HNERR_DRIVER_NOT_LOADED:		Message = "Driver not loaded"; break;
				case PSSDKRES.HNERR_CONTROL_NOT_OPENED:		Message = "Conrtrol device not opened"; break;
				case PSSDKRES.HNERR_ADAPTER_NOT_OPENED:		Message = "No currently opened adapter"; break;
				case PSSDKRES.HNERR_ADAPTER_ALREADY_OPENED:	Message = "Adapter was opened already"; break;
				case PSSDKRES.HNERR_ADAPTER_OPEN_ERR:		Message = "Error opening adapter"; break;
				case PSSDKRES.HNERR_ADAPTER_REQ_ERR:		Message = "Internal adapter request error"; break;
				case PSSDKRES.HNERR_ADAPTER_LIST_ERR:		Message = "Internal adapter list error"; break;
				case PSSDKRES.HNERR_ADAPTER_STATE_ERR:		Message = "Internal adapter state error"; break;
				case PSSDKRES.HNERR_ADAPTER_THREAD_ERR:		Message = "Internal adapter thread error"; break;
				case PSSDKRES.HNERR_ADAPTER_THREAD_COUNT:	Message = "Amount of threads of  adapter must less or equal MaxThreadCount"; break;
				case PSSDKRES.HNERR_MEM_ALLOC_ERROR:		Message = "Memory allocation error"; break;
				case PSSDKRES.HNERR_INVALID_HANDLE:			Message = "Invalid handle"; break;
				case PSSDKRES.HNERR_MEM_FREE_ERROR:			Message = "Memory free error"; break;
				case PSSDKRES.HNERR_CREATE_SYNCOBJ_ERR:		Message = "Error of creating of the system synchronize object"; break;
				case PSSDKRES.HNERR_THREAD_ERR:				Message = "Internal thread error"; break;
				case PSSDKRES.HNERR_INCOMPATIBLE_VER:		Message = "Incompatible version"; break;
				case PSSDKRES.HNERR_INSTALL_DRIVER:			Message = "Can't install driver"; break;
				case PSSDKRES.HNERR_UNINSTALL_DRIVER:		Message = "Can't uninstall driver"; break;
				case PSSDKRES.HNERR_DRIVER_WAS_INSTALLATED:	Message = "Driver was installated"; break;
				case PSSDKRES.HNERR_UNLOAD_DRIVER:			Message = "Can't unload driver"; break;
				case PSSDKRES.HNERR_TOO_BIG_PACKETS_POOL:	Message = "Packets pool size set in the PacketPool property is too big for this system"; break;

				// Also reached for HNERR_FLT_BAD_LEN, which has the same value 0x64. The text fits
				// that meaning.
				case PSSDKRES.HNERR_FLT_ERR:				Message = "Bad instructions count in filter programm"; break;
				case PSSDKRES.HNERR_NO_RET:					Message = "No return instruction at the end of filter"; break;
				case PSSDKRES.HNERR_WORK_MEM:				Message = "Wrong index of work memory cell"; break;
				case PSSDKRES.HNERR_JMP_TO_LONG:			Message = "Jump too long"; break;
				case PSSDKRES.HNERR_WRONG_INSTRUCTION:		Message = "Wrong instruction code"; break;
				case PSSDKRES.HNERR_WRONG_PARAMETER:		Message = "Wrong instruction parameter"; break;
				case PSSDKRES.HNERR_NO_PROGRAMM:			Message = "No progamm in filter"; break;
				case PSSDKRES.HNERR_LOAD_FILE_ERROR:		Message = "No file, bad file (zero len)"; break;
				case PSSDKRES.HNERR_SAVE_FILE_ERROR:		Message = "Can't write to file"; break;
				case PSSDKRES.HNERR_BUFFER_TOO_SMALL:		Message = "Memory Buffer too small"; break;
				case PSSDKRES.HNERR_BUFFER_ERROR:			Message = "Some error with buffer"; break;
				case PSSDKRES.HNERR_DIVIDE_BY_ZERO:			Message = "Divide by zero"; break;
				case PSSDKRES.HNERR_DASM_MODE_ERROR:		Message = "Error disassm mode"; break;

				// Also reached for HNERR_BPF_ERROR, which has the same value 0xC8.
				case PSSDKRES.HNERR_BPF_ERR:				Message = "Syntax error"; break;
				case PSSDKRES.HNERR_BPF_BAD_SYMBOL:			Message = "Illegal character"; break;
				case PSSDKRES.HNERR_BPF_UNTERM_COMMENT:		Message = "Unclosed comment"; break;
				case PSSDKRES.HNERR_BPF_UNTERM_STRING:		Message = "Incomplete line"; break;
				case PSSDKRES.HNERR_BPF_CANT_OPEN_FILE:		Message = "File opening error"; break;
				case PSSDKRES.HNERR_BPF_DUP_LABEL:			Message = "Duplicated label"; break;
				case PSSDKRES.HNERR_BPF_CONST_REDEFINE:		Message = "Redefined constant"; break;
				case PSSDKRES.HNERR_BPF_DEVIDE_BY_ZERO:		Message = "Division by zero"; break;
				case PSSDKRES.HNERR_BPF_BAD_MEM:			Message = "Wrong number of an internal memory cell"; break;
				case PSSDKRES.HNERR_BPF_BAD_CMD_FMT:		Message = "Wrong instruction format"; break;
				case PSSDKRES.HNERR_BPF_BAD_ID_LEN:			Message = "Identifier is too long"; break;
				case PSSDKRES.HNERR_BPF_BAD_REG:			Message = "Wrong register name"; break;
				case PSSDKRES.HNERR_BPF_BAD_SIZE:			Message = "Wrong operand size"; break;
				case PSSDKRES.HNERR_BPF_UNK_LABEL:			Message = "Unknown label"; break;
				case PSSDKRES.HNERR_BPF_BACK_LABEL:			Message = "Label points back"; break;
				case PSSDKRES.HNERR_BPF_LONG_LABEL:			Message = "JMP is too long"; break;
				case PSSDKRES.HNERR_BPF_STR_TOO_LONG:		Message = "String is too long"; break;
				case PSSDKRES.HNERR_BPF_UNKNOWN_ID:			Message = "Unknown identyfier"; break;
				case PSSDKRES.HNERR_BPF_COMPILE_ERR:		Message = "Compile error"; break;
				case PSSDKRES.HNERR_BPF_BAD_FILE_SIZE:		Message = "Bad file size"; break;
				case PSSDKRES.HNERR_BPF_BAD_STRING:			Message = "Bad string"; break;
				case PSSDKRES.HNERR_BPF_SYNTAX_ERR:			Message = "Syntax error"; break;
				case PSSDKRES.HNERR_BPF_JITCOMPILE_ERR:		Message = "BPF jit compilation error"; break;

				// Also reached for HNERR_OPEN_FILE, which has the same value 0x12C.
				case PSSDKRES.HNERR_FILEADAPTER_ERR:		Message = "File open error"; break;
				case PSSDKRES.HNERR_READ_FILE:				Message = "File read error"; break;
				case PSSDKRES.HNERR_WRITE_FILE:				Message = "File write error"; break;
				case PSSDKRES.HNERR_BAD_FILE_FORMAT:		Message = "CAP file format is not recognized completely"; break;
				case PSSDKRES.HNERR_FORMAT_VER:				Message = "CAP file format version is not supported"; break;
				case PSSDKRES.HNERR_BAD_MEDIUM_TYPE:		Message = "Wrong device type"; break;
				case PSSDKRES.HNERR_BAD_PACKET_LEN:			Message = "Packet size is greater than the buffer"; break;
				case PSSDKRES.HNERR_EOF:					Message = "End of file reached"; break;
				case PSSDKRES.HNERR_UNKNOWN_FILE_FORMAT:	Message = "Unknown CAP file format"; break;
				case PSSDKRES.HNERR_INCOMPATIBLE_MODE:		Message = "Incompatible mode"; break;
				case PSSDKRES.HNERR_FILE_SIZE_LIMIT:		Message = "File size limit is reached"; break;
				case PSSDKRES.HNERR_NO_HANDLER:				Message = "Event handler is not set"; break;

				// Every named code has a case above, so this runs only for an integer cast to
				// PSSDKRES that matches no member.
				default:
					Message = "Unknown Error !!!";
					Caption = "Warning";
					break;
			}

			// An empty caption marks a known code, which then gets its enum name as the caption.
			// For a value with two names, ToString may return either one.
			if(Caption.Length == 0) Caption = Err.ToString();

			// The same information icon is used for every code, errors included.
			MessageBox.Show(Message, Caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}
	}


	// Extended Berkeley Packet Filter opcode components:

	/* Insruction list:
     BPF_JMP	{BPF_JA,BPF_JEQ,BPF_JGT,BPF_JGE,BPF_JSET} [BPF_X|BPF_K] jt, jf*/
	/* if A... */
	/*     jump if true  (jt)*/
	/*     jump if false (jf)*/
	/* Jump always: */
	/*     BPF_JA BPF_X|BPF_K jump offset*/

	/* BPF_LD	BPF_IMM A = K */

	/* LD		BPF_LEN				A = len		*/
	/* LD		BPF_ABS [BPF_B|BPF_H|BPF_W]	A=pkt[k]	*/
	/* LD		BPF_ABS [BPF_B|BPF_H|BPF_W]	A=mem[k]	*/
	/* LD		BPF_ABS [BPF_B|BPF_H|BPF_W]	A=ext(k)	*/
	/* LD		BPF_IND [BPF_B|BPF_H|BPF_W]	A=pkt[X+k]	*/
	/* LD		BPF_IND [BPF_B|BPF_H|BPF_W]	A=mem[X+k]	*/
	/* LD		BPF_IMM				A = K		*/
	/* LD		BPF_IND				A=pkt[X+4*(pkt[k]&0x0f)+6] (IP Options header len field only)*/


	/* LDX		BPF_LEN				X = len		*/
	/* LDX		BPF_IMM				X = K		*/
	/* LDX		BPF_IND [BPF_B|BPF_H|BPF_W]	X=pkt[k]	*/
	/* LDX		BPF_IND [BPF_B|BPF_H|BPF_W]	X=mem[k]	*/
	/* LDX		BPF_IND [BPF_B|BPF_H|BPF_W]	X=ext(k)	*/
	/* LDX		BPF_IND				X=X+K		*/
	/* LDX		BPF_IND				X = (pkt[k]&0x0f)<<2	*/


	/* ST		BPF_ST				mem[k]=A	*/   //BPF_ST = 2   
	/* ST		BPF_STX				mem[k]=X   	*/   //BPF_STX = 3

	/* BPF_ALU	{BPF_ADD, BPF_SUB, BPF_MUL, BPF_DIV, BPF_OR, BPF_AND, BPF_LSH, BPF_RSH, BPF_NEG} [BPF_X|BPF_K] */
	/*		A<<k		                                                         	      */

	/* RET		BPF_RET		A=rslt (0 - filter rejects the packet, > 0 - filter passes it) */

	/* MISC		{BPF_TAX, BPF_TXA}, BPF_HTON{L,S} */

	/* HTONL	BPF_MISC	BPF_HTONL		*/
	/* HTONS	BPF_MISC	BPF_HTONS		*/


	/* This structure defines operation code */
	public struct HNBPF_INSTRUCTION
	{
		/// <summary>
		/// Field widths total 8 bytes (2+1+1+4), matching the per-instruction record written by
		/// HNBPF_PROGRAMM.Serialize. Code is 16-bit, so the custom value 0x100 of BPF_MARK fits. jt
		/// and jf cannot exceed 255.
		/// </summary>
		public System.Int16		Code;	// Operation code
		public System.Byte		jt;		// Conditional jump counter if istruction is true
		public System.Byte		jf;		// Conditional jump counter if istruction is false
		public System.Int32		k;		// Generic parameter
	}

	// This instruction is using to disasm BPF_INSTRUCTION structures
	public enum HNBpfInst
	{
	//  Instruction classes
		BPF_LD			= 0,	// Instruction class ld, grouping component #0 (Bit5 Bi4 Bit3)
		/// <summary>
		/// An opcode is built by OR-ing one value from several groups, so many names share a value
		/// and seven of them are 0. ToString on an opcode is therefore not reliable. The class is
		/// held in the low 3 bits: code &amp; 0x07.
		/// </summary>
		BPF_LDX			= 1,	// Instruction class ldx, grouping component #1
		BPF_ST			= 2,	// Instruction class st, grouping component #2
		BPF_STX			= 3,	// Instruction class stx, grouping component #3
		BPF_ALU			= 4,	// Instruction class alu, grouping component #4
		BPF_JMP			= 5,	// Instruction class jmp, grouping component #5
		BPF_RET			= 6,	// Instruction class ret, grouping component #6
		BPF_MISC		= 7,	// Instruction class misc, grouping component #7

	// <OP> component

	//  Load word size component
		BPF_W			= 0x00,	// Load word size component #0 (Bit5 Bit4 0)
		/// <summary>
		/// Size bits are code &amp; 0x18. Example: BPF_LD | BPF_H | BPF_ABS = 0x00 | 0x08 | 0x20 =
		/// 0x28.
		/// </summary>
		BPF_H			= 0x08,	// Load word size component #1
		BPF_B			= 0x10,	// Load word size component #2
		
	//  ld/ldx address mode component
		BPF_IMM			= 0x00,	//Address mode component #0 (Bit7 Bit6 Bit 5 0) Use 32 bit immediate value
		/// <summary>
		/// Address mode bits are code &amp; 0xE0.
		/// </summary>
		BPF_ABS			= 0x20,	//Address mode component #1 - Use 32 bit absolute value
		BPF_IND			= 0x40,	//Address mode component #2 - Use indirect addressing (reg + 32 bit disp)
		BPF_MEM			= 0x60,	//Address mode component #3 - Use mem[k] cell value
		BPF_LEN			= 0x80,	//Address mode component #4 - IP payload length
		BPF_MSH			= 0xa0,	//Address mode component #5 - BPF_MSH, IP Option header length

		//  alu/jump operation code component
		//  Value 0x70 reserved, Kernel code modification needed
		BPF_ADD			= 0x00,	//operation code component #0 (Bit7 Bit6 Bit5 Bit4 0) Add
		/// <summary>
		/// ALU and jump operation bits are code &amp; 0xF0. Example: BPF_JMP | BPF_JEQ | BPF_K =
		/// 0x05 | 0x10 | 0x00 = 0x15.
		/// </summary>
		BPF_SUB			= 0x10,	//operation code component #1 - Substract
		BPF_MUL			= 0x20,	//operation code component #2 - Multiply
		BPF_DIV			= 0x30,	//operation code component #3 - Divide
		BPF_OR			= 0x40,	//operation code component #4 - Logical OR
		BPF_AND			= 0x50,	//operation code component #5 - Logical AND
		BPF_LSH			= 0x60,	//operation code component #6 - Logical shift left
		BPF_RSH			= 0x70,	//operation code component #7 - Logical shift right
		BPF_NEG			= 0x80,	//operation code component #8 - Negation (dividing A on -1)
		BPF_JA			= 0x00,	//operation code component #9 - Jump instruction: unconditional
		BPF_JEQ			= 0x10,	//operation code component #10 - Conditional jump instruction: Jump if true (jt) Jump if false (jf), test for A==k
		BPF_JGT			= 0x20,	//operation code component #11 - Jump if true (jt) Jump if false (jf), test for A>k
		BPF_JGE			= 0x30,	//operation code component #12 - Jump if true (jt) Jump if false (jf) Test for A>=k
		BPF_JSET		= 0x40,	//operation code component #13 - Jump if true (jt) Jump if false (jf) Test for A&k

	//  Underlay component
		BPF_X			= 0x08,	// Underlay component #0 (Bit3)
		/// <summary>
		/// BPF_K is 0, so an opcode without the BPF_X bit takes k as its operand.
		/// </summary>
		BPF_K			= 0x00,	//Underlay component #1 (Bit3 = 0)

	//  RET component
		BPF_A			= 0x10,	// Ret component #0 (Bit4)
		
	//  misc - ax/xa instructions, signed operand represent in the PC order (little endian mode for Intel)
		BPF_TAX			= 0x00,	//Misc component #0 (Bit7 Bit6 Bit5 Bit4 Bit3 0) X can be used both 4 index and address registers
		/// <summary>
		/// BPF_TAX is 0, so within the misc class only bit 7 separates it from BPF_TXA.
		/// </summary>
		BPF_TXA			= 0x80,	//Misc component #1

		/// <summary>
		/// These reuse the values of BPF_SUB and BPF_MUL. The instruction class decides which
		/// meaning applies.
		/// </summary>
		BPF_HTONL		= 0x10,	//Misc component #2 - 40 00 00 00 10 = convert 40h to network order
		BPF_HTONS		= 0x20,	//Misc component #3
		
	// Custom instructions

	//  Mark packet. In this case 'K' field contains identifier (bit is not important)
		BPF_MARK		= 0x100	// Mark packet as matched filter

	}

}
