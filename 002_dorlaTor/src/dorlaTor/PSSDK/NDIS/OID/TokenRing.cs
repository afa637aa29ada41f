/*
 * Names the NDIS Token Ring (802.5) query codes as uint values, listed in descending order;
 * address and ring-state codes share the 0x0201 prefix and error counters share the 0x0202 prefix.
 */
namespace dorlaTor.PSSDK.NDIS.OID
{
   public enum TokenRing : uint
   {
      /// <summary>
      /// Codes 0x02020201 to 0x02020207 form one block of error counters, and the two codes at
      /// 0x020201xx below form a separate block.
      /// </summary>
      OID_802_5_INTERNAL_ERRORS = 0x02020207,
      OID_802_5_TOKEN_ERRORS = 0x02020206,
      OID_802_5_FREQUENCY_ERRORS = 0x02020205,
      OID_802_5_FRAME_COPIED_ERRORS = 0x02020204,
      OID_802_5_ABORT_DELIMETERS = 0x02020203,
      OID_802_5_AC_ERRORS = 0x02020202,
      OID_802_5_BURST_ERRORS = 0x02020201,
      OID_802_5_LOST_FRAMES = 0x02020102,
      OID_802_5_LINE_ERRORS = 0x02020101,
      OID_802_5_CURRENT_RING_STATE = 0x02010107,
      OID_802_5_CURRENT_RING_STATUS = 0x02010106,
      OID_802_5_LAST_OPEN_STATUS = 0x02010105,
      OID_802_5_CURRENT_GROUP = 0x02010104,
      OID_802_5_CURRENT_FUNCTIONAL = 0x02010103,
      OID_802_5_CURRENT_ADDRESS = 0x02010102,
      OID_802_5_PERMANENT_ADDRESS = 0x02010101,
   }
}
