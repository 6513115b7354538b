/*
 * Defines the base class for card readers and writers and lazily provides two shared instances.
 * Current is loaded from the EYE-U010 driver DLL and HCE from the HCE302H driver DLL. Each getter
 * loads its driver on first use and falls back to DeviceVirtual when loading fails. Because the
 * fallback is stored in the same field, a failed load is not retried for that property. Subclasses
 * call CheckHashValue to refuse work until SchemaHost has set the hash seed.
 */
namespace Elvatix
{
    /// <summary>
    /// 会员卡读卡器和写卡器的接口定义
    /// </summary>
    public abstract class VipDevice
    {
        static VipDevice device = null;
        static VipDevice hce = null;

        public static VipDevice Current
        {
            get
            {
                // The driver is only attempted while the field is null. After the first access,
                // the field holds either the driver or the fallback.
                if (device == null)
                {
                    string driverModel = "EYE-U010";
                    try
                    {
                        // The path is ApplicationPath + "\Elvatix.dev-EYE-U010.dll". Any exception
                        // from loading is caught and shown as an error.
                        System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(Jalmevik.NoName.ApplicationPath + "\\Elvatix.dev-" + driverModel + ".dll");
                        // If the type is missing or is not a VipDevice, the result is null without
                        // an error message, and the fallback below is used.
                        device = assembly.CreateInstance("Elvatix.DeviceBaby") as VipDevice;
                    }
                    catch { System.MsgBox.ShowError("加载读卡器驱动程序失败。"); }
                }
                // This guarantees a non-null device; callers then see NoConnect from DeviceVirtual
                // instead of a null reference.
                if (device == null) device = new DeviceVirtual();
                return device;
            }
        }

        public static VipDevice HCE
        {
            get
            {
                if (hce == null)
                {
                    string driverModel = "HCE302H";
                    try
                    {
                        // Both properties use the same type name "Elvatix.DeviceBaby", each from
                        // its own driver DLL.
                        System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(Jalmevik.NoName.ApplicationPath + "\\Elvatix.dev-" + driverModel + ".dll");
                        hce = assembly.CreateInstance("Elvatix.DeviceBaby") as VipDevice;
                    }
                    catch { System.MsgBox.ShowError("加载写卡器驱动程序失败。"); }
                }
                if (hce == null) hce = new DeviceVirtual();
                return hce;
            }
        }

        /// <summary>
        /// 未设置哈希密钥（SchemaHost.SetHashSeed）时拒绝操作
        /// </summary>
        protected void CheckHashValue()
        {
            // The check throws when the seed is null or empty, giving the message "未设置哈希密钥。
            // (0,0)".
            VipDeviceException.Check(!string.IsNullOrEmpty(ElvatixSchema.HashSeed), 0, 0, "未设置哈希密钥。");
        }

        /// <summary>
        /// 蜂鸣器响，okay 参数为 true 表示操作成功，为 false 表示操作失败。
        /// </summary>
        public abstract void Beep(bool okay);

        
        /// <summary>
        /// 读取会员卡
        /// </summary>
        /// <param name="card_id">返回读取的会员卡数据</param>
        public abstract VipDeviceStatus Read(out string card_id);

        /// <summary>
        /// 写入会员卡
        /// </summary>
        /// <param name="card_id">要写入卡中的数据</param>
        public abstract VipDeviceStatus Write(string card_id);

        /// <summary>
        /// 调用读卡器中的其它方法
        /// </summary>
        /// <param name="method">要调用的方法名</param>
        /// <param name="args">方法参数</param>
        /// <returns>方法返回值</returns>
        /// <remarks>实现此方法必须注意当读卡器初始化失败时，返回 null 值</remarks>
        public abstract object Invoke(string method, params object[] args);
    }
}
