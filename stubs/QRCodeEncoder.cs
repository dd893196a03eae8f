// 替身：ThoughtWorks.QRCode（包源不提供）。只有代码调用的成员；编码交给 QRCoder。
using System.Drawing;
using System.IO;
using System.Text;
using QRCoder;

namespace ThoughtWorks.QRCode.Codec
{
    public class QRCodeEncoder
    {
        public enum ENCODE_MODE { ALPHA_NUMERIC, NUMERIC, BYTE }
        public enum ERROR_CORRECTION { L, M, Q, H }

        /// <summary>
        /// QRCodeEncodeMode is never read here, so QRCoder chooses the mode itself, unlike
        /// ThoughtWorks.QRCode, which encodes in the mode that is set.
        /// </summary>
        public ENCODE_MODE QRCodeEncodeMode { get; set; } = ENCODE_MODE.BYTE;
        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; } = ERROR_CORRECTION.M;
        /// <summary>0 为自动选择版本</summary>
        public int QRCodeVersion { get; set; }
        /// <summary>每个模块的像素数</summary>
        public int QRCodeScale { get; set; } = 4;

        public Bitmap Encode(string content, Encoding encoding)
        {
            QRCodeGenerator.ECCLevel level = QRCodeErrorCorrect switch
            {
                ERROR_CORRECTION.L => QRCodeGenerator.ECCLevel.L,
                ERROR_CORRECTION.Q => QRCodeGenerator.ECCLevel.Q,
                ERROR_CORRECTION.H => QRCodeGenerator.ECCLevel.H,
                _ => QRCodeGenerator.ECCLevel.M,
            };
            using QRCodeGenerator generator = new QRCodeGenerator();
            using QRCodeData data = generator.CreateQrCode(content, level, encoding.CodePage == Encoding.UTF8.CodePage, false, QRCodeGenerator.EciMode.Default, QRCodeVersion > 0 ? QRCodeVersion : -1);
            byte[] png = new PngByteQRCode(data).GetGraphic(QRCodeScale);
            using MemoryStream ms = new MemoryStream(png);
            return new Bitmap(new Bitmap(ms));
        }
    }
}
