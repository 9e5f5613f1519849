#!/usr/bin/env python3
"""Stand-in for the web server of a managed agent (the remote machine that the agent
portal's actions 2-4 talk to). Serves on 127.0.0.1:PORT from its own in-memory state:
  GET  /LDClient/ldprov.cgi/<path>, /CommonMonitor/ldprov.cgi/<path>
       -> <ldprov path="/<path>"> with one <value name=".."> per entry under that path
  POST /LDClient/ldprovset.cgi/<path>?<settings>&ln=EN
       -> stores the body under /<path>, answers <ldprovset path=".." result="ok"/>
Usage: agentweb.py PORT"""
import socket, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape, quoteattr

STATE = {
    "/system/name": socket.gethostname(),
    "/drives/usage/thresholds/group": "",
    "/vmemory/thresholds": "",
}
PREFIXES = ("/LDClient/ldprov.cgi", "/CommonMonitor/ldprov.cgi")


class Handler(BaseHTTPRequestHandler):
    def answer(self, code, text):
        body = text.encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        path = self.path.split("?", 1)[0]
        for prefix in PREFIXES:
            if path.startswith(prefix):
                sub = path[len(prefix):].rstrip("/") or "/"
                found = {k: v for k, v in STATE.items() if k == sub or k.startswith(sub.rstrip("/") + "/")}
                if not found:
                    return self.answer(404, "<ldprov path=%s error=\"not found\"/>" % quoteattr(sub))
                values = "".join("<value name=%s>%s</value>" % (quoteattr(k), escape(v)) for k, v in sorted(found.items()))
                return self.answer(200, "<ldprov path=%s>%s</ldprov>" % (quoteattr(sub), values))
        self.answer(404, "<error>unknown page</error>")

    def do_POST(self):
        path = self.path.split("?", 1)[0]
        prefix = "/LDClient/ldprovset.cgi"
        if not path.startswith(prefix) or len(path) <= len(prefix):
            return self.answer(404, "<error>unknown page</error>")
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        sub = path[len(prefix):]
        STATE[sub] = body
        self.answer(200, "<ldprovset path=%s result=\"ok\"/>" % quoteattr(sub))

    def log_message(self, fmt, *args):
        sys.stderr.write("agentweb: " + (fmt % args) + "\n")


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
