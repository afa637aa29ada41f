/*
 * Shows a status code to the user: the int is cast to the Errors enum, a switch picks a fixed
 * English description, and MessageBox.Show displays it with an OK button and information icon.
 * Codes listed in the switch use the enum member's name as title; any other value gets the text
 * "Unknown Error !!!" and the title "Warning". Nothing is returned, so callers cannot tell which
 * case was taken.
 */
namespace pssdk
{
using System;
using System.Windows.Forms;

  public class HNUtils
    {
      /// <summary>
      /// MessageBox.Show is modal, so this call blocks the calling thread until the user closes the
      /// box; it relies on Windows Forms, so the process must be able to show UI.
      /// </summary>
      public static void HNGetErrorBox(int Err)
      {
        // The title stays empty unless the default branch sets it; the check after the switch then
        // fills it from the enum name.
        string title = "";
        string description = "";

        // Casting an int to an enum never throws in C#; a value with no matching member reaches
        // the default branch.
        switch ((Errors)Err)
        {
          // HNERR_OK is shown like any error, so a caller that passes every result here also gets
          // a box on success.
          case Errors.HNERR_OK: description = "No errors"; break;
          ///// Common error //////////////////////
          case Errors.HNERR_WRONG_OS: description = "Non supported OS version"; break; 
          case Errors.HNERR_CONFIG_NOT_DEFINED: description = "Adapter config were not defined"; break; 
          case Errors.HNERR_REG_OPEN_ERROR: description = "Registry key open error"; break;
          case Errors.HNERR_ADDR_ERR: description = "Address access error"; break; 
          case Errors.HNERR_SIZE_ERR: description = "Bad buffer size"; break; 
          case Errors.HNERR_COUNT_ERR: description = "Bad packets count"; break;

          ///// Driver error //////////////////////
          case Errors.HNERR_DRIVER_NOT_LOADED:    description = "Driver not loaded"; break; 
          case Errors.HNERR_CONTROL_NOT_OPENED:   description = "Conrtrol device not opened"; break; 
          case Errors.HNERR_ADAPTER_NOT_OPENED:   description = "No currently opened adapter"; break; 
          case Errors.HNERR_ADAPTER_ALREADY_OPENED: description = "Adapter was opened already"; break; 
          case Errors.HNERR_ADAPTER_OPEN_ERR:     description = "Error opening adapter"; break; 
          case Errors.HNERR_ADAPTER_REQ_ERR:      description = "Internal adapter request error"; break; 
          case Errors.HNERR_ADAPTER_LIST_ERR:     description = "Internal adapter list error"; break; 
          case Errors.HNERR_ADAPTER_STATE_ERR:    description = "Internal adapter state error"; break;
          case Errors.HNERR_ADAPTER_THREAD_ERR:   description = "Internal adapter thread error"; break; 
          case Errors.HNERR_ADAPTER_THREAD_COUNT: description = "Amount of threads of  adapter must less or equal MaxThreadCount"; break;
          case Errors.HNERR_MEM_ALLOC_ERROR:      description = "Memory allocation error"; break; 
          ///// Queue error //////////////////////
          case Errors.HNERR_INVALID_HANDLE:       description = "Invalid handle"; break; 
          case Errors.HNERR_MEM_FREE_ERROR:       description = "Memory free error"; break;
          case Errors.HNERR_BUFFER_TOO_SMALL:     description = "Memory Buffer too small"; break;
          case Errors.HNERR_CREATE_SYNCOBJ_ERR:   description = "Error of creating of the system synchronize object"; break;
          case Errors.HNERR_THREAD_ERR:           description = "Internal thread error"; break;
          case Errors.HNERR_INCOMPATIBLE_VER:     description = "Incompatible version"; break;
          ///// User Filter error /////////////////////
          case Errors.HNERR_FLT_ERR: description = "Bad instructions count in filter programm"; break; 
          case Errors.HNERR_NO_RET: description = "No return instruction at the end of filter"; break; 
          case Errors.HNERR_WORK_MEM: description = "Wrong index of work memory cell"; break; 
          case Errors.HNERR_JMP_TO_LONG: description = "Jump too long"; break; 
          case Errors.HNERR_WRONG_INSTRUCTION: description = "Wrong instruction code"; break; 
          case Errors.HNERR_WRONG_PARAMETER: description = "Wrong instruction parameter"; break; 
          case Errors.HNERR_NO_PROGRAMM: description = "No progamm in filter"; break;
          case Errors.HNERR_LOAD_FILE_ERROR: description = "No file, bad file (zero len)"; break;
          case Errors.HNERR_SAVE_FILE_ERROR: description = "Can't write to file"; break;
          case Errors.HNERR_BUFFER_ERROR: description = "Some error with buffer"; break;
          ////// User BPF compiler error /////////////////
          case Errors.HNERR_BPF_ERR: description = "Syntax error"; break; 
          case Errors.HNERR_BPF_BAD_SYMBOL: description = "Illegal character"; break; 
          case Errors.HNERR_BPF_UNTERM_COMMENT: description = "Unclosed comment"; break;  
          case Errors.HNERR_BPF_UNTERM_STRING: description = "Incomplete line"; break; 
          case Errors.HNERR_BPF_CANT_OPEN_FILE: description = "File opening error"; break;   
          case Errors.HNERR_BPF_DUP_LABEL: description = "Duplicated label"; break;   
          case Errors.HNERR_BPF_CONST_REDEFINE: description = "Redefined constant"; break;   
          case Errors.HNERR_BPF_DEVIDE_BY_ZERO: description = "Division by zero"; break;  
          case Errors.HNERR_BPF_BAD_MEM: description = "Wrong number of an internal memory cell"; break;   
          case Errors.HNERR_BPF_BAD_CMD_FMT: description = "Wrong instruction format"; break;   
          case Errors.HNERR_BPF_BAD_ID_LEN: description = "Identifier is too long"; break;   
          case Errors.HNERR_BPF_BAD_REG: description = "Wrong register name"; break;   
          case Errors.HNERR_BPF_BAD_SIZE: description = "Wrong operand size"; break;   
          case Errors.HNERR_BPF_UNK_LABEL: description = "Unknown label"; break;   
          case Errors.HNERR_BPF_BACK_LABEL: description = "Label points back"; break;   
          case Errors.HNERR_BPF_LONG_LABEL: description = "JMP is too long"; break;   
          case Errors.HNERR_BPF_STR_TOO_LONG: description = "String is too long"; break;   
          case Errors.HNERR_BPF_UNKNOWN_ID: description = "Unknown identyfier"; break;   
          case Errors.HNERR_BPF_COMPILE_ERR: description = "Compile error"; break;   
          // For example, an int matching no Errors member shows "Unknown Error !!!" titled
          // "Warning", and the title check below keeps that title.
          default:
            description = "Unknown Error !!!";
            title = "Warning";
            break;
        };
        if(title.Length == 0)
        {
          // For a listed code ToString yields the member name, so HNERR_NO_RET is titled
          // "HNERR_NO_RET" with the text about the missing return instruction.
          title = ((Errors)Err).ToString();
        }
        // Description and title are both set on every path before this call, so the box always has
        // text and a title.
        MessageBox.Show(description, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
      }
  }
}
