#!/usr/bin/env python3
# Replacement for the Dynamics CRM Web API v8.2, in memory, with exactly what 001_AlleVik sends:
# find contacts by telephone1 or mobilephone, create a contact, replace its description.
# Usage: python3 stubs/crm.py [PORT]   (0 or nothing: a free port; the first line printed names it)
import json
import re
import sys
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, unquote, urlsplit

BASE = "/api/data/v8.2/contacts"
contacts = {}
FILTER = re.compile(r"^telephone1 eq '((?:[^']|'')*)' or mobilephone eq '((?:[^']|'')*)'$")


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body=None):
        data = b"" if body is None else json.dumps(body).encode("utf-8")
        self.send_response(status)
        if body is not None:
            self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def authorized(self):
        auth = self.headers.get("Authorization", "")
        if auth.startswith("Bearer ") and auth[7:].strip():
            return True
        self.answer(401, {"error": {"message": "no bearer token"}})
        return False

    def body(self):
        return json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")

    def do_GET(self):
        url = urlsplit(self.path)
        if url.path == "/":
            return self.answer(200, {"service": "crm"})
        if url.path != BASE:
            return self.answer(404, {"error": {"message": "not found"}})
        if not self.authorized():
            return
        query = parse_qs(url.query)
        found = list(contacts.values())
        if "$filter" in query:
            match = FILTER.match(query["$filter"][0])
            if not match:
                return self.answer(400, {"error": {"message": "unsupported $filter"}})
            phone, mobile = (v.replace("''", "'") for v in match.groups())
            found = [c for c in found if c["telephone1"] == phone or c["mobilephone"] == mobile]
        self.answer(200, {"value": found})

    def do_POST(self):
        if urlsplit(self.path).path != BASE:
            return self.answer(404, {"error": {"message": "not found"}})
        if not self.authorized():
            return
        data = self.body()
        contact = {"contactid": str(uuid.uuid4()),
                   "fullname": " ".join(filter(None, [data.get("firstname"), data.get("lastname")])),
                   "lastname": data.get("lastname"), "telephone1": data.get("telephone1"),
                   "mobilephone": data.get("mobilephone"), "description": data.get("description")}
        contacts[contact["contactid"]] = contact
        print("created", json.dumps(contact), flush=True)
        if "return=representation" in self.headers.get("Prefer", ""):
            return self.answer(201, contact)
        self.send_response(204)
        self.send_header("OData-EntityId", "%s(%s)" % (BASE, contact["contactid"]))
        self.send_header("Content-Length", "0")
        self.end_headers()

    def do_PUT(self):
        match = re.match(r"^%s\(([^)]+)\)/(\w+)$" % BASE, unquote(urlsplit(self.path).path))
        if not match:
            return self.answer(404, {"error": {"message": "not found"}})
        if not self.authorized():
            return
        contact = contacts.get(match.group(1))
        if contact is None or match.group(2) not in contact or match.group(2) == "contactid":
            return self.answer(404, {"error": {"message": "no such contact or attribute"}})
        contact[match.group(2)] = self.body().get("value")
        print("updated", json.dumps(contact), flush=True)
        self.answer(204)

    def log_message(self, format, *args):
        sys.stderr.write("crm: %s\n" % (format % args))


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 0), Handler)
    print("listening on %d" % server.server_address[1], flush=True)
    server.serve_forever()
