/*
 * Shape of the JSON returned by the Wx and ZFB calls and deserialized in QRPayCode. Only these
 * three values are read.
 */
namespace Cyleto.MvvM.VM
{
    public class ResourceModel
    {

        /// <summary>
        /// 200代表成功
        /// </summary>
        public string result { get; set; }
        /// <summary>
        /// 用于轮询
        /// </summary>
        public string orderno { get; set; }
        /// <summary>
        /// 支付链接
        /// </summary>
        public string url2 { get; set; }

    }
}
