#!/usr/bin/env python3
# Replacement for Salesforce (in memory), with exactly what 004_PriviTo sends: the OAuth web-server
# flow (authorize, token by code or refresh token) and the REST calls on contacts: version list,
# SOQL query by phone or mobile phone, create, update Description. Its instance_url is its own
# base URL.
# Usage: python3 stubs/salesforce.py [PORT]   (0 or nothing: a free port; the first line names it)
import json
import re
import secrets
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlencode, urlsplit

VERSIONS = ["37.0", "38.0"]
codes = {}           # one-time code -> (client_id, redirect_uri)
refresh_tokens = {}  # refresh token -> client_id
access_tokens = set()
contacts = {}        # id -> record
QUERY = re.compile(r"^select name,phone,description from Contact where "
                   r"phone like '%((?:[^'\\]|\\.)*)%' or mobilephone like '%((?:[^'\\]|\\.)*)%'$", re.I)
SOBJECT = re.compile(r"^/services/data/v([\d.]+)/sobjects/contact/(\w*)$", re.I)


def unescape(literal):
    return re.sub(r"\\(.)", r"\1", literal)


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body=None, headers=()):
        data = b"" if body is None else json.dumps(body).encode("utf-8")
        self.send_response(status)
        for name, value in headers:
            self.send_header(name, value)
        if body is not None:
            self.send_header("Content-Type", "application/json;charset=UTF-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def base_url(self):
        return "http://" + self.headers.get("Host", "%s:%d" % self.server.server_address)

    def authorized(self):
        auth = self.headers.get("Authorization", "")
        if auth.startswith("Bearer ") and auth[7:] in access_tokens:
            return True
        self.answer(401, [{"message": "Session expired or invalid", "errorCode": "INVALID_SESSION_ID"}])
        return False

    def form(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        return {k: v[0] for k, v in parse_qs(body).items()}

    def grant(self, client_id, refresh):
        token = secrets.token_hex(16)
        access_tokens.add(token)
        answer = {"access_token": token, "instance_url": self.base_url(), "token_type": "Bearer",
                  "id": self.base_url() + "/id/" + client_id}
        if refresh:
            answer["refresh_token"] = secrets.token_hex(16)
            refresh_tokens[answer["refresh_token"]] = client_id
        return self.answer(200, answer)

    def do_GET(self):
        url = urlsplit(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        if url.path == "/services/oauth2/authorize":
            if query.get("response_type") != "code" or not query.get("client_id") or not query.get("redirect_uri"):
                return self.answer(400, {"error": "invalid_request"})
            code = secrets.token_hex(12)
            codes[code] = (query["client_id"], query["redirect_uri"])
            return self.answer(302, None, [("Location", query["redirect_uri"] + "?" + urlencode({"code": code}))])
        if url.path.rstrip("/") == "/services/data":
            return self.answer(200, [{"label": "v" + v, "url": "/services/data/v%s" % v, "version": v} for v in VERSIONS])
        match = re.match(r"^/services/data/v([\d.]+)/query/?$", url.path)
        if not match:
            return self.answer(404, [{"message": "not found", "errorCode": "NOT_FOUND"}])
        if not self.authorized():
            return
        soql = QUERY.match(query.get("q", ""))
        if not soql:
            return self.answer(400, [{"message": "unsupported query", "errorCode": "MALFORMED_QUERY"}])
        phone, mobile = unescape(soql.group(1)), unescape(soql.group(2))
        records = [{"attributes": {"type": "Contact", "url": "/services/data/v%s/sobjects/Contact/%s" % (match.group(1), c["Id"])},
                    "Name": c["Name"], "Phone": c["Phone"], "Description": c["Description"]}
                   for c in contacts.values() if phone in (c["Phone"] or "") or mobile in (c["MobilePhone"] or "")]
        self.answer(200, {"totalSize": len(records), "done": True, "records": records})

    def do_POST(self):
        url = urlsplit(self.path)
        if url.path == "/services/oauth2/token":
            form = self.form()
            if form.get("grant_type") == "authorization_code":
                issued = codes.pop(form.get("code", ""), None)
                if issued is None or issued != (form.get("client_id"), form.get("redirect_uri")) or not form.get("client_secret"):
                    return self.answer(400, {"error": "invalid_grant", "error_description": "authentication failure"})
                return self.grant(issued[0], True)
            if form.get("grant_type") == "refresh_token":
                if refresh_tokens.get(form.get("refresh_token", "")) != form.get("client_id") or not form.get("client_secret"):
                    return self.answer(400, {"error": "invalid_grant", "error_description": "expired access/refresh token"})
                return self.grant(form["client_id"], False)
            return self.answer(400, {"error": "unsupported_grant_type"})
        match = SOBJECT.match(url.path)
        if not match:
            return self.answer(404, [{"message": "not found", "errorCode": "NOT_FOUND"}])
        if not self.authorized():
            return
        fields = {k.lower(): v for k, v in json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0)))).items()}
        if not match.group(2):
            contact_id = "003" + secrets.token_hex(6).upper()
            contacts[contact_id] = {"Id": contact_id, "LastName": fields.get("lastname"), "Phone": fields.get("phone"),
                                    "MobilePhone": fields.get("mobilephone"), "Description": fields.get("description"),
                                    "Name": fields.get("lastname")}
            print("created", json.dumps(contacts[contact_id]), flush=True)
            return self.answer(201, {"id": contact_id, "success": True, "errors": []})
        contact = contacts.get(match.group(2))
        if parse_qs(url.query).get("_HttpMethod") != ["PATCH"] or contact is None:
            return self.answer(404, [{"message": "not found", "errorCode": "NOT_FOUND"}])
        if "description" in fields:
            contact["Description"] = fields["description"]
        print("updated", json.dumps(contact), flush=True)
        self.answer(204)

    def log_message(self, format, *args):
        sys.stderr.write("salesforce: %s\n" % (format % args))


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 0), Handler)
    print("listening on %d" % server.server_address[1], flush=True)
    server.serve_forever()
