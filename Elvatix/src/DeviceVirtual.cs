/*
 * Supplies a do-nothing card device that stands in when no real reader or writer is available;
 * every operation reports no connection.
 */
namespace Elvatix
{
    public class DeviceVirtual : VipDevice
    {
        public override void Beep(bool okay)
        {
            // 空实现
        }
        public override VipDeviceStatus Read(out string card_id)
        {
            // The out value is set to an empty string so callers get a value even though no card
            // was read.
            card_id = string.Empty;
            return VipDeviceStatus.NoConnect;
        }
        public override VipDeviceStatus Write(string card_id)
        {
            
            return VipDeviceStatus.NoConnect;
        }
        public override object Invoke(string method, params object[] args)
        {
            return null;
        }
    }
}
