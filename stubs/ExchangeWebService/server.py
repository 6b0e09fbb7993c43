#!/usr/bin/env python3
"""Stands in for the Office 365 calendar web service that the Exchange calendar plug-in calls through the client's
service reference (Oblatix.CyveTor.Client.Exchange365WebService): one SOAP operation, FindCalendarItems, over HTTPS
with Basic authentication, answering from a local file instead of a mailbox:
    {"username": "ann", "password": "secret",
     "items": [{"Id": "m1", "Title": "Planning", "Location": "Room 4", "Description": "Q1",
                "Start": "2026-12-14T09:00:00+01:00", "End": "2026-12-14T10:00:00+01:00", "IsAllDayEvent": false}]}
It returns the items that overlap the calendar view's StartDate..EndDate, by start time, at most MaxEntriesReturned.
The client checks the server's certificate: the first run makes a self-signed one for 127.0.0.1 (openssl) in the
certificate folder; trust it for the client's runs with `HOME=<home> cert-sync --user <folder>/cert.pem`.
Point the client here with the setting Exchange365WebServiceUrl = https://127.0.0.1:<port>/EWS/Exchange.asmx
Usage: server.py data.json port certificate-folder
"""
import base64, datetime, http.server, json, os, ssl, subprocess, sys
import xml.etree.ElementTree as ET
from xml.sax.saxutils import escape

MESSAGES = "http://schemas.microsoft.com/exchange/services/2006/messages"
TYPES = "http://schemas.microsoft.com/exchange/services/2006/types"


def parse_time(text):
    value = datetime.datetime.fromisoformat(text.replace("Z", "+00:00"))
    return value if value.tzinfo else value.astimezone()


def find_items(data, view):
    start, end = parse_time(view["StartDate"]), parse_time(view["EndDate"])
    items = [i for i in data["items"] if parse_time(i["Start"]) < end and parse_time(i["End"]) > start]
    items.sort(key=lambda i: parse_time(i["Start"]))
    return items[:int(view["MaxEntriesReturned"])] if view.get("MaxEntriesReturned") else items


def calendar_view(body):
    for element in ET.fromstring(body).iter():
        if element.tag.split("}")[-1] == "calendarView":
            view = {k.split("}")[-1]: v for k, v in element.attrib.items()}
            view.update({c.tag.split("}")[-1]: c.text for c in element})
            return view
    raise ValueError("no calendarView in the request")


def item_xml(item):
    fields = ["Id", "Title", "Location", "Description", "Start", "End", "IsAllDayEvent"]
    values = {f: item.get(f) for f in fields}
    values["IsAllDayEvent"] = "true" if item.get("IsAllDayEvent") else "false"
    for f in ("Start", "End"):
        values[f] = parse_time(item[f]).astimezone(datetime.timezone.utc).strftime("%Y-%m-%dT%H:%M:%SZ")
    return "<CalendarItemType xmlns:t=\"%s\">%s</CalendarItemType>" % (
        TYPES, "".join("<t:%s>%s</t:%s>" % (f, escape(str(values[f])), f) for f in fields if values[f] is not None))


class Handler(http.server.BaseHTTPRequestHandler):
    def do_POST(self):
        data = json.load(open(self.server.data_path))
        expected = "Basic " + base64.b64encode(("%s:%s" % (data["username"], data["password"])).encode()).decode()
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if self.headers.get("Authorization") != expected:
            self.send_response(401)
            self.send_header("WWW-Authenticate", 'Basic realm="EWS"')
            self.send_header("Content-Length", "0")
            self.end_headers()
            return
        try:
            items = find_items(data, calendar_view(body))
            status, answer = 200, ("<FindCalendarItemsResponse xmlns=\"%s\"><FindCalendarItemsResult>%s</FindCalendarItemsResult>"
                                   "</FindCalendarItemsResponse>" % (MESSAGES, "".join(item_xml(i) for i in items)))
        except (ValueError, KeyError, ET.ParseError) as error:
            status, answer = 500, "<s:Fault><faultcode>s:Client</faultcode><faultstring>%s</faultstring></s:Fault>" % escape(str(error))
        reply = ("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>%s</s:Body></s:Envelope>" % answer).encode()
        self.send_response(status)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(reply)))
        self.end_headers()
        self.wfile.write(reply)


def main():
    data_path, port, folder = sys.argv[1], int(sys.argv[2]), sys.argv[3]
    cert, key = os.path.join(folder, "cert.pem"), os.path.join(folder, "key.pem")
    if not os.path.exists(cert):
        os.makedirs(folder, exist_ok=True)
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-keyout", key, "-out", cert,
                        "-days", "30", "-subj", "/CN=127.0.0.1", "-addext", "subjectAltName=IP:127.0.0.1"],
                       check=True, capture_output=True)
    server = http.server.HTTPServer(("127.0.0.1", port), Handler)
    server.data_path = data_path
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print("FindCalendarItems on https://127.0.0.1:%d/EWS/Exchange.asmx, certificate %s" % (port, cert), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
