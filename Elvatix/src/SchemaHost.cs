namespace Elvatix
{
    /// <summary>
    /// 该类提供各类密钥供应用程序进行个性化配置
    /// </summary>
    public class SchemaHost
    {
        /// <summary>
        /// 设置哈希密钥，不用进行账套管理的原因是，余额的计算要有密钥，而密钥必须进行加密
        /// 因此不适合保存到单独的数据表中。
        /// </summary>
        /// <param name="seed"></param>
        public static void SetHashSeed(string seed)
        {
            // The value is stored as given. A later call replaces it, and null is not rejected.
            ElvatixSchema.HashSeed = seed;
        }
    }
}
