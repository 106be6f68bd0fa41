#!/usr/bin/env python3
"""Stand-in for the outside servers that the domain scan (Scanner.Run) reaches, for machines that
can't reach them: the two DNS-over-HTTPS resolvers (cloudflare-dns.com and dns.google, JSON API)
and the scanned sites, all answered from domains.json beside this file, read again on every request.

  dohserver.py --hosts           prints "address name" for every name the scan may open
  dohserver.py CERT KEY          serves 127.0.0.1:443 (TLS), 127.0.0.1:80 and 127.0.0.2:80

Names with an HTTPS site (and the resolvers) live on 127.0.0.1; the others on 127.0.0.2, where
nothing listens on 443, so their HTTPS fails at once. doh.sh starts and stops it."""
import json
import os
import ssl
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

DATA = os.path.join(os.path.dirname(os.path.abspath(__file__)), "domains.json")
RESOLVERS = ("cloudflare-dns.com", "dns.google")
TYPES = {"A": 1, "CNAME": 5, "MX": 15, "TXT": 16, "AAAA": 28, "CAA": 257}


def load():
    with open(DATA, encoding="utf-8") as f:
        return json.load(f)


def find(zones, name):
    """The zone that holds name (the longest suffix) and the name's records, or None."""
    zone = max((z for z in zones if name == z or name.endswith("." + z)), key=len, default=None)
    if zone is None:
        return None, None
    return zone, zones[zone]["records"].get("@" if name == zone else name[: -len(zone) - 1])


def answer(zones, name, rtype):
    """The DoH JSON answer: Status 3 for a name the data does not hold, CNAMEs followed."""
    zone, records = find(zones, name)
    if records is None:
        return {"Status": 3, "AD": bool(zone and zones[zone].get("dnssec"))}
    out = []
    for _ in range(5):
        if "CNAME" in records and rtype != "CNAME":
            target = records["CNAME"][0]
            out.append({"name": name + ".", "type": 5, "TTL": 300, "data": target})
            name = target.rstrip(".")
            records = find(zones, name)[1] or {}
            continue
        for value in records.get(rtype, []):
            if rtype == "TXT":  # DoH quotes TXT data, in pieces of at most 255 characters
                value = " ".join('"%s"' % value[i:i + 255] for i in range(0, max(len(value), 1), 255))
            out.append({"name": name + ".", "type": TYPES[rtype], "TTL": 300, "data": value})
        break
    return {"Status": 0, "AD": bool(zones[zone].get("dnssec")), "Answer": out}


def hosts(data):
    """Every name the scan may open: the resolvers, the sites, each plain name and its www."""
    names = set(data["sites"])
    for zone, z in data["zones"].items():
        for rel in z["records"]:
            if not rel.startswith("_") and "._" not in rel:
                name = zone if rel == "@" else rel + "." + zone
                names.update((name, "www." + name))
    lines = ["127.0.0.1 " + r for r in RESOLVERS]
    for name in sorted(names):
        https = "https" in data["sites"].get(name, {})
        lines.append(("127.0.0.1 " if https else "127.0.0.2 ") + name)
    return lines


class Handler(BaseHTTPRequestHandler):
    def setup(self):
        if isinstance(self.request, ssl.SSLSocket):
            self.request.do_handshake()
        super().setup()

    def reply(self, code, headers=(), body=b""):
        self.send_response_only(code)  # no Server header but the data's
        for k, v in headers:
            self.send_header(k, v)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        data = load()
        host = (self.headers.get("Host") or "").split(":")[0].lower()
        https = isinstance(self.connection, ssl.SSLSocket)
        url = urlsplit(self.path)
        if https and host in RESOLVERS:
            q = parse_qs(url.query)
            name = q.get("name", [""])[0].rstrip(".").lower()
            rtype = q.get("type", ["A"])[0].upper()
            if rtype not in TYPES:
                return self.reply(400)
            body = json.dumps(answer(data["zones"], name, rtype)).encode()
            return self.reply(200, [("Content-Type", "application/dns-json")], body)
        site = data["sites"].get(host, {})
        if https and "https" in site:
            return self.reply(site["https"], site.get("headers", {}).items())
        mode = site.get("http", "none")
        if not https and mode == "redirect":
            return self.reply(301, [("Location", "https://" + host + "/")])
        if not https and mode == "plain":
            return self.reply(200, site.get("headers", {}).items())
        self.reply(404)

    def log_message(self, *args):
        pass


class Server(ThreadingHTTPServer):
    daemon_threads = True
    request_queue_size = 128


def main():
    if sys.argv[1:] == ["--hosts"]:
        print("\n".join(hosts(load())))
        return
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(sys.argv[1], sys.argv[2])
    servers = [Server(("127.0.0.1", 443), Handler), Server(("127.0.0.1", 80), Handler), Server(("127.0.0.2", 80), Handler)]
    servers[0].socket = ctx.wrap_socket(servers[0].socket, server_side=True, do_handshake_on_connect=False)
    for s in servers[1:]:
        threading.Thread(target=s.serve_forever, daemon=True).start()
    servers[0].serve_forever()


if __name__ == "__main__":
    main()
