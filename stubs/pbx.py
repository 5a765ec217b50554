#!/usr/bin/env python3
# Stand-in for the desktop phone client's local API (https://localhost:3001/pcapi/v1/), with a
# self-signed certificate made at start with openssl. It authorizes (a token and a refresh token),
# refreshes the token, and for a valid token "dials": prints `calling NUM` and records the call.
# Usage: python3 stubs/pbx.py [PORT]   (default 3001; the first line printed names it)
import json
import os
import secrets
import ssl
import subprocess
import sys
import tempfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

tokens = {}   # refresh token -> its current token
calls = []


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body):
        data = json.dumps(body).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        length = int(self.headers.get("Content-Length", 0))
        try:
            body = json.loads(self.rfile.read(length) or b"{}")
        except ValueError:
            return self.answer(400, {"code": 400, "msg": "bad json"})
        if self.path == "/pcapi/v1/authorized":
            refresh, token = secrets.token_hex(16), secrets.token_hex(16)
            tokens[refresh] = token
            print("authorized", flush=True)
            return self.answer(200, {"code": 0, "data": {"token": token, "refreshtoken": refresh}})
        if self.path == "/pcapi/v1/authorized/refreshcode":
            refresh = body.get("authorizedcode")
            if refresh not in tokens:
                return self.answer(401, {"code": 401, "msg": "unknown refresh code"})
            tokens[refresh] = secrets.token_hex(16)
            print("refreshed", flush=True)
            return self.answer(200, {"code": 0, "data": {"token": tokens[refresh]}})
        if self.path == "/pcapi/v1/accessed/call":
            if not body.get("token") or body.get("token") not in tokens.values():
                return self.answer(401, {"code": 401, "msg": "invalid token"})
            if not body.get("num"):
                return self.answer(400, {"code": 400, "msg": "no number"})
            calls.append(body["num"])
            print("calling %s" % body["num"], flush=True)
            return self.answer(200, {"code": 0})
        self.answer(404, {"code": 404, "msg": "not found"})

    def log_message(self, format, *args):
        sys.stderr.write("pbx: %s\n" % (format % args))


if __name__ == "__main__":
    folder = tempfile.mkdtemp()
    cert, key = os.path.join(folder, "cert.pem"), os.path.join(folder, "key.pem")
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "1", "-subj", "/CN=localhost",
                    "-keyout", key, "-out", cert], check=True, capture_output=True)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 3001), Handler)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print("listening on %d" % server.server_address[1], flush=True)
    server.serve_forever()
