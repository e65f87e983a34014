#!/usr/bin/env python3
"""Stand-in for Companion, the control surface program that DorreVel presses over HTTP.

Not the real program: it answers GET / and POST /api/location/{page}/{row}/{col}/press on
127.0.0.1 at the port given at start, and prints each press.

    python3 stubs/companion/companion_stub.py 8711
"""
import re
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PRESS = re.compile(r"^/api/location/(\d+)/(\d+)/(\d+)/press$")


class Companion(BaseHTTPRequestHandler):
    def respondre(self, codi, text):
        cos = text.encode()
        self.send_response(codi)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(cos)))
        self.end_headers()
        self.wfile.write(cos)

    def do_GET(self):
        if self.path == "/":
            self.respondre(200, "Companion stand-in\n")
        else:
            self.respondre(404, "not found\n")

    def do_POST(self):
        boto = PRESS.match(self.path)
        if not boto:
            self.respondre(404, "not found\n")
            return
        pagina, fila, columna = boto.groups()
        print(f"PRESS page={pagina} row={fila} col={columna}", flush=True)
        self.respondre(200, "ok\n")

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    port = int(sys.argv[1])
    print(f"Companion stand-in on http://127.0.0.1:{port}", flush=True)
    ThreadingHTTPServer(("127.0.0.1", port), Companion).serve_forever()
