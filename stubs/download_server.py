#!/usr/bin/env python3
# Stand-in for the download server that downloadForm fetches the tool from (it can't be had here).
# Usage: python3 stubs/download_server.py FOLDER PORT USER PASSWORD
# Listens on 127.0.0.1:PORT and serves the files of FOLDER to requests with HTTP Basic
# credentials USER and PASSWORD. The program reaches it through http_proxy, so the request
# line carries the absolute URL: the file name is taken from that URL's path.
import base64
import os
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import unquote, urlsplit

folder, port, user, password = sys.argv[1], int(sys.argv[2]), sys.argv[3], sys.argv[4]
expected = "Basic " + base64.b64encode(f"{user}:{password}".encode()).decode()


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        if self.headers.get("Authorization") != expected:
            self.send_response(401)
            self.send_header("WWW-Authenticate", 'Basic realm="download"')
            self.send_header("Content-Length", "0")
            self.end_headers()
            return
        path = os.path.join(folder, os.path.basename(unquote(urlsplit(self.path).path)))
        if not os.path.isfile(path):
            self.send_error(404)
            return
        with open(path, "rb") as f:
            data = f.read()
        self.send_response(200)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


HTTPServer(("127.0.0.1", port), Handler).serve_forever()
