#!/usr/bin/env python3
"""Stand-in licence server for Program's licence providers; it refuses every request.

It takes the place of the hosts the licence code talks to: Lemon Squeezy's licence API (form
posts to .../activate, .../validate, .../deactivate), Polar's licence-key calls and the signed
licence authority. It binds 127.0.0.1 only and answers every request with 403 Forbidden and a
JSON body {"error": ...}, so no licence is ever activated, validated or issued through it.

Usage: python3 licence_server.py [port]   (port 0 or none: a free port)
The first line on stdout is the base address, e.g. http://127.0.0.1:40123/ ; point the
providers' HttpClient.BaseAddress at it (setting LANLARIO.LicenceServer, see README).
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class RefusingHandler(BaseHTTPRequestHandler):
    def refuse(self):
        length = int(self.headers.get("Content-Length") or 0)
        if length:
            self.rfile.read(length)
        body = json.dumps({"error": "This licence server stand-in refuses every request."}).encode()
        self.send_response(403)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    do_GET = do_POST = do_PUT = do_PATCH = do_DELETE = refuse

    def log_message(self, format, *args):
        sys.stderr.write("licence stand-in: %s %s\n" % (self.command, self.path))


def main():
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 0
    server = ThreadingHTTPServer(("127.0.0.1", port), RefusingHandler)
    print("http://127.0.0.1:%d/" % server.server_address[1], flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
