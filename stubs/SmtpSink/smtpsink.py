#!/usr/bin/env python3
"""Stands in for the mail server the product sends e-mail through (MPEmail, SMTP on the core's
network): a small SMTP server on 127.0.0.1 that accepts every message and stores it, as an MTA
delivers it (Return-Path and Delivered-To lines first, then the message), in one .eml file per
message in the folder given.

    python3 smtpsink.py --port 2525 --dir run/mail
"""
import argparse
import os
import socketserver
import threading
import time

counter = 0
counter_lock = threading.Lock()


class Session(socketserver.StreamRequestHandler):
    def reply(self, line):
        self.wfile.write((line + "\r\n").encode("ascii"))
        self.wfile.flush()

    def handle(self):
        self.reply("220 localhost SMTP sink ready")
        sender, recipients = None, []
        while True:
            raw = self.rfile.readline()
            if not raw:
                return
            line = raw.decode("utf-8", "replace").rstrip("\r\n")
            verb = line[:4].upper()
            if verb == "EHLO":
                self.reply("250-localhost")
                self.reply("250-8BITMIME")
                self.reply("250 SIZE 52428800")
            elif verb == "HELO":
                self.reply("250 localhost")
            elif verb == "MAIL":
                sender, recipients = address(line), []
                self.reply("250 OK")
            elif verb == "RCPT":
                if sender is None:
                    self.reply("503 MAIL first")
                    continue
                recipients.append(address(line))
                self.reply("250 OK")
            elif verb == "DATA":
                if not recipients:
                    self.reply("503 RCPT first")
                    continue
                self.reply("354 End data with <CR><LF>.<CR><LF>")
                body = []
                while True:
                    raw = self.rfile.readline()
                    if not raw:
                        return
                    if raw in (b".\r\n", b".\n"):
                        break
                    body.append(raw[1:] if raw.startswith(b"..") else raw)
                name = store(self.server.folder, sender, recipients, b"".join(body))
                self.reply("250 OK stored as " + name)
                sender, recipients = None, []
            elif verb == "RSET":
                sender, recipients = None, []
                self.reply("250 OK")
            elif verb == "NOOP":
                self.reply("250 OK")
            elif verb == "QUIT":
                self.reply("221 Bye")
                return
            else:
                self.reply("502 Command not implemented")


def address(line):
    """The address between < and > of a MAIL FROM / RCPT TO line."""
    value = line.split(":", 1)[1] if ":" in line else ""
    if "<" in value and ">" in value:
        return value[value.index("<") + 1:value.index(">")]
    return value.strip().split(" ")[0]


def store(folder, sender, recipients, data):
    global counter
    with counter_lock:
        counter += 1
        name = "%s-%d-%04d.eml" % (time.strftime("%Y%m%d-%H%M%S"), os.getpid(), counter)
    head = "Return-Path: <%s>\r\n" % sender + "".join("Delivered-To: %s\r\n" % r for r in recipients)
    tmp = os.path.join(folder, "." + name)
    with open(tmp, "wb") as f:
        f.write(head.encode("utf-8") + data)
    os.replace(tmp, os.path.join(folder, name))
    return name


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main():
    p = argparse.ArgumentParser(description="SMTP sink on 127.0.0.1 that stores each message as a file")
    p.add_argument("--port", type=int, default=2525)
    p.add_argument("--dir", default="mail")
    a = p.parse_args()
    os.makedirs(a.dir, exist_ok=True)
    server = Server(("127.0.0.1", a.port), Session)
    server.folder = a.dir
    print("SMTP sink on 127.0.0.1:%d, messages in %s" % (a.port, a.dir), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
