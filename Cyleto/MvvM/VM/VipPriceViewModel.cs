/*
 * Describes one purchasable plan. Ids is sent as the product id, Keys is the slot position, Codes
 * separates personal from enterprise, and the amounts and texts are shown to the user. The type
 * raises no change notifications.
 */
using Cyleto.MvvM.VM._6LyricsConversion;
using System.Windows.Media;

namespace Cyleto.MvvM.VM
{
    public class VipPriceViewModel
    {
        /// <summary>
        /// The brush is resolved from application resources when the object is created, so
        /// Application.Current must exist. OpenVIPVM overrides it in its object initializers.
        /// </summary>
        public LinearGradientBrush SelectBrush { get; set; } = System.Windows.Application.Current.FindResource("VipBrush4") as LinearGradientBrush;//背景渐变笔刷

        public VipPriceViewModel()
        {
        }

        public VipPriceViewModel(int ids, int codes, string title, double actualAmount, double predictAmout, string remark, string scanCodeMsg)
        {
            Ids = ids;
            Codes = codes;
            Title = title;
            ActualAmount = actualAmount;
            PredictAmout = predictAmout;
            Remark = remark;
            ScanCodeMsg = scanCodeMsg;
        }
        /// <summary>
        /// FID
        /// </summary>
        public int Ids
        {
            get; set;
        }
        /// <summary>
        /// (排序用的)对应的值
        /// </summary>
        public int Keys { get; set; }
        /// <summary>
        /// 区分个人还是 企业
        /// </summary>
        /// 0.个人
        /// 1.企业
        public int Codes { get; set; }
        /// <summary>
        /// 三个月,半年,一年,永久,套餐包...
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 实际金额
        /// </summary>
        public double ActualAmount { get; set; }
        /// <summary>
        /// 预测金额
        /// </summary>
        public double PredictAmout { get; set; }

        private double _couponAmout;
        /// <summary>
        /// 优惠金额
        /// </summary>
        public double CouponAmout
        {
            get { return _couponAmout; }
            set
            {
                // Compares boxed doubles and assigns only when they differ. The stored value ends
                // up equal to value either way.
                if (!Equals(CouponAmout, value))
                    _couponAmout = value;
            }

        }
        /// <summary>
        /// 贮存备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 扫码信息
        /// </summary>
        public string ScanCodeMsg { get; set; }

    }
}
