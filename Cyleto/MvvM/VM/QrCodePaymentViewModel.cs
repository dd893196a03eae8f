/*
 * Carries a plan id with its actual, original and coupon amounts. The constructor copies its
 * arguments in that order.
 */
namespace Cyleto.MvvM.VM
{
    public class QrCodePaymentViewModel
    {
        public QrCodePaymentViewModel(int ids ,double actualAmount, double originalPriceAmount, double couponAmout)
        {
            Ids = ids;
            ActualAmount= actualAmount;
            OriginalPriceAmount= originalPriceAmount;
            CouponAmout= couponAmout;
        }
        /// <summary>
        /// id
        /// </summary>
        public int Ids { get; set; }
        /// <summary>
        /// 实际金额
        /// </summary>
        public double ActualAmount { get; set; }
        /// <summary>
        /// 原价格
        /// </summary>
        public double OriginalPriceAmount { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public double CouponAmout { get; set; }
    }
}
