#!/usr/bin/env python3
"""Stand-in for the vendor's account/licence server, listening on this machine only
(127.0.0.1, port 80 by default; --port, --host). Not the vendor's server; never grants membership.

替身：供应商账号/授权服务器的本机替身，不是供应商的服务器。

供应商的服务拿不到，这个程序只在本机监听（--host 默认 127.0.0.1，--port 默认 80），
让启动和登录流程不依赖真实服务也能跑通。它从不授予会员：isreg 永远是 0。
hosts 文件把 www.vendor-site.example、www.musicservice.example、
www.audio-service.example、www.api-service.example 指到 127.0.0.1（代码外的设置）。
只用标准库。按路径应答（不看 Host 头），GET 和 POST 都收（表单正文 + 查询串）。
"""
import argparse
import json
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit


def login_state(code):
    """LoginStateModel 的形状（Cyleto/MvvM/Models/LoginStateModel.cs）：
    code(dynamic)、isreg(int)、expiretime(dynamic)、result(long)。
    expiretime 为 null：MainWindow.SetLoginUIViewItem 只在它能解析成日期时才去查 GetExpireDate。"""
    return {"code": code, "isreg": 0, "expiretime": None, "result": 200}


def users(params):
    # 调用方：AssemblyInfoHelpBase.GetUserInfo、PhoneUC、WeChatScanCodeUC；只读 result/isreg/expiretime。
    # 按请求回显所发的 openid/username/logintype/code（多余字段 Newtonsoft.Json 会忽略），非会员。
    body = login_state(params.get("code", ""))
    for k in ("openid", "username", "logintype"):
        body[k] = params.get(k, "")
    return "application/json", json.dumps(body, ensure_ascii=False)


def vip(params):
    # 授权检查（AssemblyInfoHelpBase.GetIsVIP）：替身一律不授权，isreg 0。
    return "application/json", json.dumps(login_state(None))


def phonesms(params):
    # PhoneUC.CbxVerificationCode_Click 不读回复，只要请求不抛异常就开始 60 秒倒计时。
    # 验证码由客户端生成并在客户端比对；这里不校验，只把"短信内容"打印到本机控制台。
    print("phonesms: phone=%s code=%s (短信替身，未发送)" % (params.get("phone", ""), params.get("code", "")),
          file=sys.stderr)
    return "text/plain; charset=utf-8", "ok"


def loginuid(params):
    # 会员迁移（PhoneUC、WeChatScanCodeUC、LoginWindow）：回复被忽略；替身不迁移任何东西。
    return "text/plain; charset=utf-8", "ok"


def post360sem(params):
    # MainWindow 只要回复非空白就写 OCPost=1（HttpHelper.Post360SEMOcpc）。
    return "text/plain; charset=utf-8", "ok"


def get_expire_date(params):
    # MainWindow.SetLoginUIViewItem：ToLower().Trim() == "pdf360_null" 表示不弹过期提示。
    return "text/plain; charset=utf-8", "pdf360_null"


ROUTES = {
    "/newproject/users.ashx": users,
    "/newproject/vip.ashx": vip,
    "/newproject/phonesms.ashx": phonesms,
    "/newproject/loginuid.ashx": loginuid,
    "/post360sem.ashx": post360sem,
    "/newproject/getexpiredate.ashx": get_expire_date,
}


class Handler(BaseHTTPRequestHandler):
    def _params(self):
        url = urlsplit(self.path)
        params = {k: v[-1] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        length = int(self.headers.get("Content-Length") or 0)
        if length > 0:
            form = self.rfile.read(length).decode("utf-8", "replace")
            params.update({k: v[-1] for k, v in parse_qs(form, keep_blank_values=True).items()})
        return url.path.lower(), params

    def _answer(self):
        path, params = self._params()
        route = ROUTES.get(path)
        if route is None:
            ctype, text = "text/plain; charset=utf-8", "not found"
            status = 404
        else:
            (ctype, text), status = route(params), 200
        data = text.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    do_GET = _answer
    do_POST = _answer


def main():
    ap = argparse.ArgumentParser(description="Stand-in for the vendor's account/licence server (local only).")
    ap.add_argument("--host", default="127.0.0.1")
    ap.add_argument("--port", type=int, default=80)
    args = ap.parse_args()
    server = ThreadingHTTPServer((args.host, args.port), Handler)
    print("account server stand-in on http://%s:%d/" % (args.host, args.port), file=sys.stderr)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass
    finally:
        server.server_close()


if __name__ == "__main__":
    main()
