#!/usr/bin/env python3
"""Stand-in for the outside systems that the station reaches over HTTP and that can't be had here.

Each system is a module beside this file (e.g. calling.py) with ROUTES = {"/prefix/Action": handler}.
A handler takes the request (method, path, query, form, json, body) and returns what is answered:
a str as text, bytes as they are, anything else as JSON; or a (status, value) pair.
State lives in memory while the server runs. Usage: server.py [port] (8070, Web.config's settings).
"""
import importlib, json, os, sys, urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
sys.path.insert(0, HERE)
ROUTES = {"/ping": lambda request: "pong"}
for name in sorted(os.listdir(HERE)):
    if name.endswith(".py") and name != "server.py":
        ROUTES.update(importlib.import_module(name[:-3]).ROUTES)


class Request:
    def __init__(self, handler, body):
        url = urllib.parse.urlsplit(handler.path)
        self.method, self.path, self.body = handler.command, url.path, body
        self.query = dict(urllib.parse.parse_qsl(url.query, keep_blank_values=True))
        kind = handler.headers.get("Content-Type", "")
        self.form = dict(urllib.parse.parse_qsl(body.decode("utf-8", "replace"))) if "form-urlencoded" in kind else {}
        try:
            self.json = json.loads(body.decode("utf-8-sig")) if body and "form-urlencoded" not in kind else None
        except ValueError:
            self.json = None

    def value(self, key, default=None):
        """A field from the query, the form or a JSON object body."""
        for source in (self.query, self.form, self.json if isinstance(self.json, dict) else {}):
            if key in source:
                return source[key]
        return default


class Handler(BaseHTTPRequestHandler):
    def handle_one(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        request = Request(self, body)
        route = ROUTES.get(request.path) or ROUTES.get(request.path.rstrip("/"))
        status, value = (404, {"error": "no such route"}) if route is None else (200, route(request))
        if isinstance(value, tuple):
            status, value = value
        if isinstance(value, bytes):
            data, kind = value, "application/octet-stream"
        elif isinstance(value, str):
            data, kind = value.encode("utf-8"), "text/plain; charset=utf-8"
        else:
            data, kind = json.dumps(value, ensure_ascii=False).encode("utf-8"), "application/json; charset=utf-8"
        self.send_response(status)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    do_GET = do_POST = do_PUT = do_DELETE = handle_one

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8070), Handler).serve_forever()
