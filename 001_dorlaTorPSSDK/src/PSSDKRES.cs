using System;

namespace dorlaTor.PSSDK
{
	// unit: generic
	// Error code
	// Ошибка PacketSniffer SDK

	/// <summary>
	/// Possible returned result codes
	/// </summary>
	public enum PSSDKRES
	{
		// OK No Error
		HNERR_OK						= 0x00,	//< No error

		// Common Errors
		HNERR_WRONG_OS					= 0x01,	//< Unsupported OS
		/// <summary>
		/// Common errors fill 0x01 to 0x1B without gaps. HNERR_OK (0) is the only success value.
		/// </summary>
		HNERR_CONFIG_NOT_DEFINED		= 0x02,	//< Adapter config not defined
		HNERR_REG_OPEN_ERROR			= 0x03,	//< Registry key open error
		HNERR_ADDR_ERR					= 0x04,	//< Address access error
		HNERR_SIZE_ERR					= 0x05,	//< Incorrect size
		HNERR_COUNT_ERR					= 0x06,	//< Incorrect packets count (value of packets count must equal or greater then 1)
		HNERR_DRIVER_NOT_LOADED			= 0x07,	//< Driver not loaded
		HNERR_CONTROL_NOT_OPENED		= 0x08,	//< Driver control device not opened (PS_OpenControl not called)
		HNERR_ADAPTER_NOT_OPENED		= 0x09,	//< Adapter not opened (PS_OpenAdapter not called)
		HNERR_ADAPTER_ALREADY_OPENED	= 0x0A,	//< Adapter already opened
		HNERR_ADAPTER_OPEN_ERR			= 0x0B,	//< Error opening low level network card driver
		HNERR_ADAPTER_REQ_ERR			= 0x0C,	//< Error execution request to low level network card driver (setting filter, open package)
		HNERR_ADAPTER_LIST_ERR			= 0x0D,	//< Adapter list operation error (for example adding adapter already in list)
		HNERR_ADAPTER_STATE_ERR			= 0x0E,	//< Adapter state error (see HNAdapterState type)
		HNERR_ADAPTER_THREAD_ERR		= 0x0F,	//< Adapter thread error (see HNAdapter.Thread method)
		HNERR_ADAPTER_THREAD_COUNT		= 0x10,	//< Amount of threads bigger than MaxThreadCount
		HNERR_MEM_ALLOC_ERROR			= 0x11,	//< Memory allocation error
		HNERR_INVALID_HANDLE			= 0x12,	//< Invalid nhandl
		HNERR_MEM_FREE_ERROR			= 0x13,	//< Memory free error
		HNERR_CREATE_SYNCOBJ_ERR		= 0x14,	//< Error of creating synchronization object
		HNERR_THREAD_ERR				= 0x15,	//< Thread error (creating, opening, closing)
		HNERR_INCOMPATIBLE_VER			= 0x16,	//< Incompatible version (low level network card driver version number different from value returned by PS_GetDriverVersion)
		HNERR_INSTALL_DRIVER			= 0x17,	//< Error installing device driver
		HNERR_UNINSTALL_DRIVER			= 0x18,	//< Error removing device driver
		HNERR_DRIVER_WAS_INSTALLATED	= 0x19,	//< Device driver already installed
		HNERR_UNLOAD_DRIVER				= 0x1A,	//< Error unloading device driver
		HNERR_TOO_BIG_PACKETS_POOL		= 0x1B,	//< Packet pool size set in the PacketPool parameter is too high for this system

		// Filter errors
		HNERR_FLT_ERR					= 0x64,  //< Filter error
		/// <summary>
		/// The filter group starts at 0x64 (100). This name has the same value as HNERR_FLT_ERR, so
		/// the two compare equal and cannot be told apart once returned.
		/// </summary>
		HNERR_FLT_BAD_LEN				= 0x64,  //< Incorrect filter size (number of instruction with filter programm)
		HNERR_NO_RET					= 0x65,  //< No RET instruction in filter
		HNERR_WORK_MEM					= 0x66,  //< Incorrect cell number in internal memory
		HNERR_JMP_TO_LONG				= 0x67,  //< Jump too long
		HNERR_WRONG_INSTRUCTION			= 0x68,  //< Incorrect instruction
		HNERR_WRONG_PARAMETER			= 0x69,  //< nhandle irrelevant parameter
		HNERR_NO_PROGRAMM				= 0x6A,  //< No filter programm
		HNERR_LOAD_FILE_ERROR			= 0x6B,  //< File open error
		HNERR_SAVE_FILE_ERROR			= 0x6C,  //< File save error
		HNERR_BUFFER_TOO_SMALL			= 0x6D,  //< Buffer size not enough
		HNERR_BUFFER_ERROR				= 0x6E,  //< Error with buffer
		HNERR_DIVIDE_BY_ZERO			= 0x6F,  //< Divide by zero
		HNERR_DASM_MODE_ERROR			= 0x70,  //< Disasm mode error

		// BPF ASM errors
		HNERR_BPF_ERR					= 0xC8,  //< Compiler error
		/// <summary>
		/// The assembler group starts at 0xC8 (200). HNERR_BPF_ERROR has the same value as
		/// HNERR_BPF_ERR.
		/// </summary>
		HNERR_BPF_ERROR					= 0xC8,  //< Compiler error
		HNERR_BPF_BAD_SYMBOL			= 0xC9,  //< Unknown character
		HNERR_BPF_UNTERM_COMMENT		= 0xCA,  //< Unterminated comment
		HNERR_BPF_UNTERM_STRING			= 0xCB,  //< Unterminated string
		HNERR_BPF_CANT_OPEN_FILE		= 0xCC,  //< Can't open file
		HNERR_BPF_DUP_LABEL				= 0xCD,  //< Duplicate label
		HNERR_BPF_CONST_REDEFINE		= 0xCE,  //< Constant redefine
		HNERR_BPF_DEVIDE_BY_ZERO		= 0xCF,  //< Divide by zero
		HNERR_BPF_BAD_MEM				= 0xD0,  //< Incorrect memory cell number
		HNERR_BPF_BAD_CMD_FMT			= 0xD1,  //< Incorrect instruction format
		HNERR_BPF_BAD_ID_LEN			= 0xD2,  //< Identifier too long
		HNERR_BPF_BAD_REG				= 0xD3,  //< Incorrect register
		HNERR_BPF_BAD_SIZE				= 0xD4,	 //< Incorrect size of instruction argument (32, 16, 8)
		HNERR_BPF_UNK_LABEL				= 0xD5,	 //< Unknown label
		HNERR_BPF_BACK_LABEL			= 0xD6,	 //< Label jump to previous instruction
		HNERR_BPF_LONG_LABEL			= 0xD7,	 //< Label jump too long
		HNERR_BPF_STR_TOO_LONG			= 0xD8,	 //< Too long string
		HNERR_BPF_UNKNOWN_ID			= 0xD9,	 //< Unknown identifier
		HNERR_BPF_COMPILE_ERR			= 0xDA,	 //< Compilation error
		HNERR_BPF_BAD_FILE_SIZE			= 0xDB,	 //< Bad file size
		HNERR_BPF_BAD_STRING			= 0xDC,  //< Bad string
		HNERR_BPF_SYNTAX_ERR			= 0xDD,  //< Syntax error
		HNERR_BPF_JITCOMPILE_ERR		= 0xDE,  //< JIT Compilation Error

		// CAP file reader error
		HNERR_FILEADAPTER_ERR			= 0x12C, //< File reader error
		/// <summary>
		/// The CAP file group starts at 0x12C (300). HNERR_OPEN_FILE has the same value as
		/// HNERR_FILEADAPTER_ERR.
		/// </summary>
		HNERR_OPEN_FILE					= 0x12C, //< File open error
		HNERR_READ_FILE					= 0x12D, //< File read error
		HNERR_WRITE_FILE				= 0x12E, //< File write error
		HNERR_BAD_FILE_FORMAT			= 0x12F, //< CAP file can not be recognized
		HNERR_FORMAT_VER				= 0x130, //< CAP file format version not supported
		HNERR_BAD_MEDIUM_TYPE			= 0x131, //< Incorrect medium type
		HNERR_BAD_PACKET_LEN			= 0x132, //< Packet size larger than buffer
		HNERR_EOF						= 0x133, //< End of file
		HNERR_UNKNOWN_FILE_FORMAT		= 0x134, //< Unknown format of file
		HNERR_INCOMPATIBLE_MODE			= 0x135, //< Incompatible mode
		HNERR_FILE_SIZE_LIMIT			= 0x136, //< File size limit
		/// <summary>
		/// A code added to any group also needs a case in HNUtils.HNGetErrorBox; without one it is
		/// shown as an unknown error.
		/// </summary>
		HNERR_NO_HANDLER				= 0x137  //< No event handler
	}
}
