#!/usr/bin/env python3
"""Stand-in for the vendor's update server (not the real one): serves, on 127.0.0.1, an update feed
in the format the program's update check reads (MRUFiles/MRUListItem), whatever version is asked
for. The feed offers one release, for 64-bit and for 32-bit programs.

    python3 stubs/update-feed/server.py [port] [version]

The port defaults to 8765 (0 picks a free one); the version offered defaults to 1.4.0. The first
line printed is the address to give the program in CSVIEWER_UPDATE_URL.
"""
import http.server
import sys

port = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
major, minor, build = (sys.argv[2] if len(sys.argv) > 2 else "1.4.0").split(".")


def item(is64bit):
    return ("<MRUListItem><MajorVersion>%s</MajorVersion><MinorVersion>%s</MinorVersion><Build>%s</Build>"
            "<ReleaseNotesLatestUrl>http://127.0.0.1/releasenotes</ReleaseNotesLatestUrl>"
            "<ReleaseDate>2026-12-01</ReleaseDate><VersionSignature>%s.%s.%s</VersionSignature>"
            "<Note>Release %s.%s.%s</Note><Is64Bit>%s</Is64Bit></MRUListItem>"
            % (major, minor, build, major, minor, build, major, minor, build, is64bit))


FEED = ("<?xml version=\"1.0\" encoding=\"utf-8\"?><MRUFiles>" + item("1") + item("0") + "</MRUFiles>").encode("utf-8")


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        self.send_response(200)
        self.send_header("Content-Type", "application/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(FEED)))
        self.end_headers()
        self.wfile.write(FEED)

    def log_message(self, format, *args):
        pass


server = http.server.HTTPServer(("127.0.0.1", port), Handler)
print("http://127.0.0.1:%d/" % server.server_port, flush=True)
server.serve_forever()
