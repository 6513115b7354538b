/*
 * Hands out new VIP book numbers through ElvatixSchema's generator.
 */
namespace Elvatix
{
    public class VipBook
    {
        public static string NewBookNumber()
        {
            return ElvatixSchema.NewVipBookNumber();
        }
    }
}
