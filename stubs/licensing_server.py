#!/usr/bin/env python3
"""Stand-in for the licensing server: HTTP on 127.0.0.1:8632 that refuses every request.

Every request gets status 404 with the reason phrase "License is not valid" and the body
{"message": "License is not valid"}. Nothing makes it grant a licence or a trial.
"""
from http.server import BaseHTTPRequestHandler, HTTPServer

BODY = b'{"message": "License is not valid"}'


class Refusal(BaseHTTPRequestHandler):
    def refuse(self):
        self.rfile.read(int(self.headers.get("Content-Length") or 0))
        self.send_response(404, "License is not valid")
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(BODY)))
        self.end_headers()
        self.wfile.write(BODY)

    do_GET = do_POST = do_PUT = do_DELETE = refuse

    def log_message(self, format, *args):
        pass


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", 8632), Refusal).serve_forever()
