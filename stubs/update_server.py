#!/usr/bin/python3
"""Stand-in for the update server that misc.getFinalVersion asks (not the real one): a small HTTP
server on 127.0.0.1 that answers the final-version request with the version given at start. The
program reaches it through the http_proxy setting, so the URL in misc.cs stays as it is."""
import argparse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

VERSION_PATH = "/util/WSJT-X_HRD_log_lookup/getVersion.aspx"


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        if url.path != VERSION_PATH or parse_qs(url.query).get("version") != ["final"]:
            self.send_error(404)
            return
        body = "CurrentVersionBegin:{}:CurrentVersionEnd".format(self.server.version).encode("ascii")
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    parser = argparse.ArgumentParser(description="update-server stand-in")
    parser.add_argument("--port", type=int, default=8091)
    parser.add_argument("--version", required=True)
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.version = args.version
    server.serve_forever()
