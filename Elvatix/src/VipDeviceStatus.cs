namespace Elvatix
{
    /// <summary>
    /// 定义读卡器与写卡器操作后返回的状态码
    /// Result of reading a card device; Unknown is the default value (0).
    /// </summary>
    public enum VipDeviceStatus { 
        /// <summary>
        /// 未知，未曾设定的状态表示出现意外情况
        /// </summary>
        Unknown,
        
        /// <summary>
        /// 无法连接读卡器或写卡器
        /// </summary>
        NoConnect,	//连接失败
        
        /// <summary>
        /// 未插入磁卡
        /// </summary>
        NoCard,
        
        /// <summary>
        /// 空白的磁卡（无信息）
        /// </summary>
        EmptyCard,

        /// <summary>
        /// 损坏的磁卡
        /// </summary>
        BadCard,
        
        /// <summary>
        /// 操作正常
        /// </summary>
        Success,

        /// <summary>
        /// 写保护的磁卡
        /// </summary>
        WriteProtected,

        /// <summary>
        /// 非法的磁卡（不是本系统写入的）
        /// </summary>
        IllegalCard,

        /// <summary>
        /// 操作正常，同 Success
        /// </summary>
        Okay = Success
    }
}
