#!/usr/bin/env python3
"""Stand-in for Microsoft's sign-in service (not rebuilt: only what lets the program's MSAL
code run here). An HTTPS server on 127.0.0.1 that answers MSAL's device code request and its
token requests for the one user it was started with: the device code is granted at once, and
a refresh token it issued gives a new access token. The id_token is unsigned."""
import argparse, base64, http.server, json, secrets, ssl, threading, time, urllib.parse

def b64url(data):
    return base64.urlsafe_b64encode(json.dumps(data).encode()).decode().rstrip("=")

class SignIn(http.server.BaseHTTPRequestHandler):
    refresh_tokens = set()
    lock = threading.Lock()

    def answer(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def tokens(self, tenant, client_id, scope):
        opts, now = self.server.opts, int(time.time())
        oid, tid = "00000000-0000-0000-0000-0000000000aa", "00000000-0000-0000-0000-0000000000bb"
        claims = {"aud": client_id, "iss": f"https://127.0.0.1:{opts.port}/{tid}/v2.0", "iat": now,
                  "nbf": now, "exp": now + opts.lifetime, "name": opts.user, "oid": oid, "sub": oid,
                  "tid": tid, "preferred_username": opts.user, "ver": "2.0"}
        refresh_token = secrets.token_urlsafe(24)
        with self.lock:
            self.refresh_tokens.add(refresh_token)
        return {"token_type": "Bearer", "scope": scope, "expires_in": opts.lifetime,
                "ext_expires_in": opts.lifetime, "access_token": secrets.token_urlsafe(32),
                "refresh_token": refresh_token, "id_token": b64url({"alg": "none", "typ": "JWT"}) + "." + b64url(claims) + ".",
                "client_info": b64url({"uid": oid, "utid": tid})}

    def do_POST(self):
        form = urllib.parse.parse_qs(self.rfile.read(int(self.headers.get("Content-Length", 0))).decode())
        field = lambda name: form.get(name, [""])[0]
        tenant, _, endpoint = self.path.split("?")[0].strip("/").partition("/")
        if endpoint == "oauth2/v2.0/devicecode":
            code = secrets.token_hex(4).upper()
            return self.answer(200, {"user_code": code, "device_code": secrets.token_urlsafe(16),
                                     "verification_uri": f"https://127.0.0.1:{self.server.opts.port}/devicelogin",
                                     "expires_in": 900, "interval": 1,
                                     "message": f"To sign in, enter the code {code} (the sign-in stand-in grants it at once)."})
        if endpoint == "oauth2/v2.0/token":
            grant = field("grant_type")
            if grant == "refresh_token":
                with self.lock:
                    known = field("refresh_token") in self.refresh_tokens
                if not known:
                    return self.answer(400, {"error": "invalid_grant", "error_description": "The refresh token is not valid."})
            elif grant not in ("device_code", "urn:ietf:params:oauth:grant-type:device_code"):
                return self.answer(400, {"error": "unsupported_grant_type", "error_description": grant})
            return self.answer(200, self.tokens(tenant, field("client_id"), field("scope")))
        self.answer(404, {"error": "not_found", "error_description": self.path})

    def log_message(self, fmt, *args):
        print(self.command, self.path, flush=True)

if __name__ == "__main__":
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=44300)
    parser.add_argument("--user", default="admin@contoso.com")
    parser.add_argument("--lifetime", type=int, default=3600, help="seconds an access token lasts")
    parser.add_argument("--cert", required=True)
    parser.add_argument("--key", required=True)
    opts = parser.parse_args()
    server = http.server.ThreadingHTTPServer(("127.0.0.1", opts.port), SignIn)
    server.opts = opts
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(opts.cert, opts.key)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    server.serve_forever()
