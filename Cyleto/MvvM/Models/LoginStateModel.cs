/*
 * Shapes for JSON login traffic. UserConfingModel and OAuth_Token are marked as request data, and
 * LoginStateModel and OAuth_UserInfo as response data. Members declared dynamic accept whatever
 * JSON value arrives, which Newtonsoft.Json fills with its token types.
 */
using Cyleto.MvvM.VM.Logins;

namespace Cyleto.MvvM.Models
{
    //请求参数
    public class UserConfingModel
    {
        /// <summary>
        /// key, by and ptype start with fixed defaults, so callers only set the user-specific
        /// fields.
        /// </summary>
        public string key { get; set; } = "YOUR_API_KEY";
        public string by { get; set; } = "1";
        public string openid { get; set; }
        public string code { get; set; }
        public string username { get; set; }
        public string logintype { get; set; }
        public string ptype { get; set; } = "9";
        public int isreg { get; set; }
        public dynamic expiretime { get; set; }
    }

    //返回参数
    public class LoginStateModel
    {
        public dynamic code { get; set; }
        public int isreg { get; set; }
        public dynamic expiretime { get; set; }
        /// <summary>
        /// result is a long, so the response must hold an integer here or deserialization fails.
        /// </summary>
        public long result { get; set; }
    }

    //请求参数
    public class OAuth_Token
    {
        /// <summary>
        /// Public fields and a property are mixed here; Newtonsoft.Json reads and writes both the
        /// same way.
        /// </summary>
        public string openid;
        public string access_token;
        public long expires_in;
        public string refresh_token;
        public string unionid { get; set; }
        public string scope;
    }

    //返回参数
    public class OAuth_UserInfo
    {
        public string openid { get; set; }
        public string nickname { get; set; }
        public int sex { get; set; }
        public string language { get; set; }
        public string city { get; set; }
        public string province { get; set; }
        public string country { get; set; }
        public string headimgurl { get; set; }
        public dynamic privilege { get; set; }
        public string unionid { get; set; }
    }
}
