/*
 * Turns a PSSDKRES result code into a short English message and shows it in a modal OK message
 * box. The class has no state and one static method. Both the outer switch and the nested switch
 * in its default branch set the message text. For every recognised code the caption is the enum
 * member's name. Only an unrecognised code gets the generic "Unknown Error !!!" text with a
 * "Warning" caption. The same Asterisk icon is used for every code, including HNERR_OK.
 */
using System;
using System.Windows.Forms;

namespace dorlaTor.PSSDK
{
    public class HNUtils
    {
        /// <summary>
        /// Does not return until the user closes the box, since MessageBox.Show is modal.
        /// </summary>
        public static void HNGetErrorBox(PSSDKRES Err)
        {
            // Both start empty; every recognised case leaves caption empty so the name fallback
            // below fills it in.
            string text = string.Empty;
            string caption = string.Empty;
            // The outer switch covers general, driver, adapter, memory, filter-program and BPF
            // compiler codes; anything else drops into the nested switch.
            switch (Err)
            {
                case PSSDKRES.HNERR_OPEN_FILE: text = "File open error"; break;
                // HNERR_OK is handled like any other code, so calling this after success still
                // shows a box reading "No errors".
                case PSSDKRES.HNERR_OK: text = "No errors"; break;
                case PSSDKRES.HNERR_WRONG_OS: text = "Non supported OS version"; break;
                case PSSDKRES.HNERR_CONFIG_NOT_DEFINED: text = "Adapter config were not defined"; break;
                case PSSDKRES.HNERR_REG_OPEN_ERROR: text = "Registry key open error"; break;
                case PSSDKRES.HNERR_ADDR_ERR: text = "Address access error"; break;
                case PSSDKRES.HNERR_SIZE_ERR: text = "Bad buffer size"; break;
                case PSSDKRES.HNERR_COUNT_ERR: text = "Bad packets count"; break;
                case PSSDKRES.HNERR_DRIVER_NOT_LOADED: text = "Driver not loaded"; break;
                case PSSDKRES.HNERR_CONTROL_NOT_OPENED: text = "Conrtrol device not opened"; break;
                case PSSDKRES.HNERR_ADAPTER_NOT_OPENED: text = "No currently opened adapter"; break;
                case PSSDKRES.HNERR_ADAPTER_ALREADY_OPENED: text = "Adapter was opened already"; break;
                case PSSDKRES.HNERR_ADAPTER_OPEN_ERR: text = "Error opening adapter"; break;
                case PSSDKRES.HNERR_ADAPTER_REQ_ERR: text = "Internal adapter request error"; break;
                case PSSDKRES.HNERR_ADAPTER_LIST_ERR: text = "Internal adapter list error"; break;
                case PSSDKRES.HNERR_ADAPTER_STATE_ERR: text = "Internal adapter state error"; break;
                case PSSDKRES.HNERR_ADAPTER_THREAD_ERR: text = "Internal adapter thread error"; break;
                case PSSDKRES.HNERR_ADAPTER_THREAD_COUNT: text = "Amount of threads of  adapter must less or equal MaxThreadCount"; break;
                case PSSDKRES.HNERR_MEM_ALLOC_ERROR: text = "Memory allocation error"; break;
                case PSSDKRES.HNERR_INVALID_HANDLE: text = "Invalid handle"; break;
                case PSSDKRES.HNERR_MEM_FREE_ERROR: text = "Memory free error"; break;
                case PSSDKRES.HNERR_CREATE_SYNCOBJ_ERR: text = "Error of creating of the system synchronize object"; break;
                case PSSDKRES.HNERR_THREAD_ERR: text = "Internal thread error"; break;
                case PSSDKRES.HNERR_INCOMPATIBLE_VER: text = "Incompatible version"; break;
                case PSSDKRES.HNERR_INSTALL_DRIVER: text = "Can't install driver"; break;
                case PSSDKRES.HNERR_UNINSTALL_DRIVER: text = "Can't uninstall driver"; break;
                case PSSDKRES.HNERR_DRIVER_WAS_INSTALLATED: text = "Driver was installated"; break;
                case PSSDKRES.HNERR_UNLOAD_DRIVER: text = "Can't unload driver"; break;
                case PSSDKRES.HNERR_TOO_BIG_PACKETS_POOL: text = "Packets pool size set in the PacketPool property is too big for this system"; break;
                // These codes come from checking a filter program: its length, its final return,
                // memory cell indexes, jumps, instruction codes and parameters.
                case PSSDKRES.HNERR_FLT_BAD_LEN: text = "Bad instructions count in filter programm"; break;
                case PSSDKRES.HNERR_NO_RET: text = "No return instruction at the end of filter"; break;
                case PSSDKRES.HNERR_WORK_MEM: text = "Wrong index of work memory cell"; break;
                case PSSDKRES.HNERR_JMP_TO_LONG: text = "Jump too long"; break;
                case PSSDKRES.HNERR_WRONG_INSTRUCTION: text = "Wrong instruction code"; break;
                case PSSDKRES.HNERR_WRONG_PARAMETER: text = "Wrong instruction parameter"; break;
                case PSSDKRES.HNERR_NO_PROGRAMM: text = "No progamm in filter"; break;
                case PSSDKRES.HNERR_LOAD_FILE_ERROR: text = "No file, bad file (zero len)"; break;
                case PSSDKRES.HNERR_SAVE_FILE_ERROR: text = "Can't write to file"; break;
                case PSSDKRES.HNERR_BUFFER_TOO_SMALL: text = "Memory Buffer too small"; break;
                case PSSDKRES.HNERR_BUFFER_ERROR: text = "Some error with buffer"; break;
                case PSSDKRES.HNERR_DIVIDE_BY_ZERO: text = "Divide by zero"; break;
                case PSSDKRES.HNERR_DASM_MODE_ERROR: text = "Error disassm mode"; break;
                // HNERR_BPF_ERROR and HNERR_BPF_SYNTAX_ERR share the text "Syntax error", so only
                // the caption (the member name) tells the user which one occurred.
                case PSSDKRES.HNERR_BPF_ERROR: text = "Syntax error"; break;
                case PSSDKRES.HNERR_BPF_BAD_SYMBOL: text = "Illegal character"; break;
                case PSSDKRES.HNERR_BPF_UNTERM_COMMENT: text = "Unclosed comment"; break;
                case PSSDKRES.HNERR_BPF_UNTERM_STRING: text = "Incomplete line"; break;
                case PSSDKRES.HNERR_BPF_CANT_OPEN_FILE: text = "File opening error"; break;
                case PSSDKRES.HNERR_BPF_DUP_LABEL: text = "Duplicated label"; break;
                case PSSDKRES.HNERR_BPF_CONST_REDEFINE: text = "Redefined constant"; break;
                // HNERR_DIVIDE_BY_ZERO and HNERR_BPF_DEVIDE_BY_ZERO have different texts, and
                // their captions differ as well.
                case PSSDKRES.HNERR_BPF_DEVIDE_BY_ZERO: text = "Division by zero"; break;
                case PSSDKRES.HNERR_BPF_BAD_MEM: text = "Wrong number of an internal memory cell"; break;
                case PSSDKRES.HNERR_BPF_BAD_CMD_FMT: text = "Wrong instruction format"; break;
                case PSSDKRES.HNERR_BPF_BAD_ID_LEN: text = "Identifier is too long"; break;
                case PSSDKRES.HNERR_BPF_BAD_REG: text = "Wrong register name"; break;
                case PSSDKRES.HNERR_BPF_BAD_SIZE: text = "Wrong operand size"; break;
                case PSSDKRES.HNERR_BPF_UNK_LABEL: text = "Unknown label"; break;
                case PSSDKRES.HNERR_BPF_BACK_LABEL: text = "Label points back"; break;
                case PSSDKRES.HNERR_BPF_LONG_LABEL: text = "JMP is too long"; break;
                case PSSDKRES.HNERR_BPF_STR_TOO_LONG: text = "String is too long"; break;
                case PSSDKRES.HNERR_BPF_UNKNOWN_ID: text = "Unknown identyfier"; break;
                case PSSDKRES.HNERR_BPF_COMPILE_ERR: text = "Compile error"; break;
                case PSSDKRES.HNERR_BPF_BAD_FILE_SIZE: text = "Bad file size"; break;
                case PSSDKRES.HNERR_BPF_BAD_STRING: text = "Bad string"; break;
                case PSSDKRES.HNERR_BPF_SYNTAX_ERR: text = "Syntax error"; break;
                case PSSDKRES.HNERR_BPF_JITCOMPILE_ERR: text = "BPF jit compilation error"; break;
                default:
                    // The file adapter codes after HNERR_OPEN_FILE.
                    switch (Err)
                    {
                        // These codes cover capture (CAP) files: read and write failures, format
                        // and version checks, medium type, packet length, end of file, mode, size
                        // limit, and a missing event handler.
                        case PSSDKRES.HNERR_READ_FILE: text = "File read error"; break;
                        case PSSDKRES.HNERR_WRITE_FILE: text = "File write error"; break;
                        case PSSDKRES.HNERR_BAD_FILE_FORMAT: text = "CAP file format is not recognized completely"; break;
                        case PSSDKRES.HNERR_FORMAT_VER: text = "CAP file format version is not supported"; break;
                        case PSSDKRES.HNERR_BAD_MEDIUM_TYPE: text = "Wrong device type"; break;
                        case PSSDKRES.HNERR_BAD_PACKET_LEN: text = "Packet size is greater than the buffer"; break;
                        case PSSDKRES.HNERR_EOF: text = "End of file reached"; break;
                        case PSSDKRES.HNERR_UNKNOWN_FILE_FORMAT: text = "Unknown CAP file format"; break;
                        case PSSDKRES.HNERR_INCOMPATIBLE_MODE: text = "Incompatible mode"; break;
                        case PSSDKRES.HNERR_FILE_SIZE_LIMIT: text = "File size limit is reached"; break;
                        case PSSDKRES.HNERR_NO_HANDLER: text = "Event handler is not set"; break;
                        // This is the only branch that sets a caption, so an integer cast to
                        // PSSDKRES that matches no case here shows "Warning" instead of a number.
                        default: text = "Unknown Error !!!"; caption = "Warning"; break;
                    }
                    break;
            }
            // Falls back to the enum name as the caption.
            if (caption.Length == 0)
            {
                // Enum.ToString gives the member name, so HNERR_EOF shows the caption "HNERR_EOF"
                // over the text "End of file reached".
                caption = Err.ToString();
            }
            // The icon does not depend on the code, so errors and HNERR_OK look the same apart
            // from their text.
            MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
    }
}
