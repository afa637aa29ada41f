/*
 * Names the NDIS TCP/IP offload and IPsec security-association query codes; the uint base type is
 * needed because values such as 0xFC010206 exceed the int range.
 */
namespace dorlaTor.PSSDK.NDIS.OID
{
   public enum TCPIP : uint
   {
      OID_TCP_TASK_IPSEC_DELETE_UDPESP_SA = 0xFC010206,
      OID_TCP_TASK_IPSEC_ADD_UDPESP_SA = 0xFC010205,
      OID_TCP_SAN_SUPPORT = 0xFC010204,
      OID_TCP_TASK_IPSEC_DELETE_SA = 0xFC010203,
      OID_TCP_TASK_IPSEC_ADD_SA = 0xFC010202,
      OID_TCP_TASK_OFFLOAD = 0xFC010201
   }
}
