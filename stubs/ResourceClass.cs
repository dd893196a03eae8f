// 替身：供应商的支付库 resourcelibrary.dll（计费服务，无法获得，也不重建）。
// Wx / ZFB 在本机生成一个订单号和一个付款链接（ResourceModel 读取的 JSON）；
// GetIsPaymentSuccess 永远回答“未支付”，会员检查因此保持有效。
using System;
using Newtonsoft.Json;

namespace resourcelibrary
{
    public class resourceclass
    {
        /// <summary>微信下单</summary>
        public string Wx(int productid, string title, string code, string channel, string oc, string by, string openid, string version, string ptype, int coupon)
        {
            return CreateOrder("wxpay", productid, title, code, channel, openid, coupon);
        }

        /// <summary>支付宝下单</summary>
        public string ZFB(int productid, string title, string code, string channel, string oc, string by, string openid, string version, string ptype, int coupon)
        {
            return CreateOrder("alipay", productid, title, code, channel, openid, coupon);
        }

        /// <summary>支付状态：1 为已支付。替身永远回答未支付（0）。</summary>
        public int GetIsPaymentSuccess(string orderno)
        {
            return 0;
        }

        private static string CreateOrder(string payType, int productid, string title, string code, string channel, string openid, int coupon)
        {
            string orderno = DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N").Substring(0, 8);
            string url2 = $"https://pay.invalid/{payType}?orderno={orderno}&productid={productid}&channel={Uri.EscapeDataString(channel ?? "")}&openid={Uri.EscapeDataString(openid ?? "")}&coupon={coupon}";
            return JsonConvert.SerializeObject(new { result = "200", orderno, url2 });
        }
    }
}
