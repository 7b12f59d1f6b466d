#!/usr/bin/env python3
"""Stand-in for the update server behind api_url_main: answers GET /api_servers/listdel.aspx
with a list file, one entry a line, `name|0` a folder, `name|1` a file.
Usage: listdel_server.py PORT [LIST_FILE]  (port 0 takes a free one; the port is printed)
The updater reaches it through http_proxy=http://127.0.0.1:PORT, so requests name the whole URL."""
import os, sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlsplit

list_file = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(__file__), "listdel.txt")


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        if urlsplit(self.path).path != "/api_servers/listdel.aspx":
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
