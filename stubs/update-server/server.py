#!/usr/bin/env python3
"""Stand-in for the update server that the editor posts to at start (UpdateCheck).

Takes the POST to /trk/essential/chkupdate.php, prints the fields it got and answers OK.
Usage: python3 server.py [port]   (the program posts to port 80 of update-server.example)
"""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        if self.path != "/trk/essential/chkupdate.php":
            self.send_error(404)
            return
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        fields = parse_qs(body.strip())
        for name in ("Product", "Version", "Timestamp", "User", "Hostname"):
            print("%s=%s" % (name, fields.get(name, [""])[0]), flush=True)
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.end_headers()
        self.wfile.write(b"OK")


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 80
    HTTPServer(("127.0.0.1", port), Handler).serve_forever()
