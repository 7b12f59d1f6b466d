#!/usr/bin/env python3
"""Stand-in for the update server behind api_url_main (https://updates.example): answers
GET /api_servers/listdel.aspx over TLS with a list file, one entry a line, `name|0` a folder, `name|1` a file.
Usage: listdel_server.py PORT [LIST_FILE]  (port 0 takes a free one; the port is printed)
The updater reaches it through http_proxy=http://127.0.0.1:PORT: it asks to CONNECT to updates.example:443,
and the tunnel speaks TLS with stubs/updates.example.pem, a self-signed test certificate that the client must trust."""
import os, ssl, sys
from http.server import BaseHTTPRequestHandler, HTTPServer

here = os.path.dirname(os.path.abspath(__file__))
list_file = sys.argv[2] if len(sys.argv) > 2 else os.path.join(here, "listdel.txt")
tls = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
tls.load_cert_chain(os.path.join(here, "updates.example.pem"))


class Handler(BaseHTTPRequestHandler):
    tunnel = False  # the list is served inside the TLS tunnel only, never in plain HTTP

    def do_CONNECT(self):
        self.send_response(200)
        self.end_headers()
        self.connection = tls.wrap_socket(self.connection, server_side=True)
        self.rfile = self.connection.makefile("rb")
        self.wfile = self.connection.makefile("wb")
        self.tunnel = True
        self.handle_one_request()

    def do_GET(self):
        if not self.tunnel or self.path != "/api_servers/listdel.aspx":
            self.send_error(404)
            return
        with open(list_file, "rb") as f:
            body = f.read()
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


server = HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
print(server.server_port, flush=True)
server.serve_forever()
