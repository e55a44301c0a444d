# Stand-in for the maker's update and licence server, reached as the HTTP proxy (http_proxy=http://127.0.0.1:PORT).
# Usage: python3 update_server.py PORT LATEST_VERSION
# As a licence server it always refuses: a registration number in r locks the key (DA = 1).
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit
from xml.sax.saxutils import escape

latest = sys.argv[2]


def version(v):
    return [int(p) for p in v.split(".") if p.isdigit()]


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        query = parse_qs(urlsplit(self.path).query)
        values = {"ActVersion": latest}
        if query.get("r", [""])[0].split("|")[0]:
            values["DA"] = "1"
        body = "".join("<RegVal><Name>%s</Name><Val>%s</Val></RegVal>" % (n, escape(v)) for n, v in values.items())
        if version(query.get("V", [""])[0]) < version(latest):
            body += "<ShowMsgBox>Version %s is out: please update.</ShowMsgBox>" % escape(latest)
        data = ("<Update>%s</Update>" % body).encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/xml")
        self.end_headers()
        self.wfile.write(data)


HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
