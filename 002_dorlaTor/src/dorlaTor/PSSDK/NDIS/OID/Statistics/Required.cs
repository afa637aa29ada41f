/*
 * Names the uint codes of the required NDIS statistics queries: sent and received frame counts,
 * errors, and receives dropped for lack of buffers.
 */
namespace dorlaTor.PSSDK.NDIS.OID.Statistics
{
   public enum Required : uint
   {
      OID_GEN_RCV_NO_BUFFER = 0x00020105,
      OID_GEN_RCV_ERROR = 0x00020104,
      OID_GEN_XMIT_ERROR = 0x00020103,
      OID_GEN_RCV_OK = 0x00020102,
      OID_GEN_XMIT_OK = 0x00020101
   }
}
