#!/usr/bin/env python3
"""Stand-in for the vendor's support web service (doit.asmx), for norritia's tests and sample start.

Usage: support_service.py PORT DATA.json
Serves on 127.0.0.1:PORT the three GET methods norritia calls, each answering an ASMX string
element. The str parameter splits on ';' and its first field must be the method's access word
from the data file; a wrong word gets HTTP 403. Support lines, gold subscription end dates
(yyyy/mm/dd, Persian calendar) and message texts come from the data file; callback requests are
kept in memory while the stand-in runs.
"""
import datetime
import json
import sys
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape


def persian_today():
    """Today's date in the Persian (Solar Hijri) calendar, as yyyy/mm/dd."""
    today = datetime.date.today()
    # Farvardin 1 falls on March 20 or 21; find the one of this Gregorian year by counting the
    # Persian year's length from a known Nowruz (1 Farvardin 1400 = 2021-03-21).
    nowruz, year = datetime.date(2021, 3, 21), 1400
    while True:
        length = 366 if is_persian_leap(year) else 365
        if today < nowruz:
            year -= 1
            nowruz -= datetime.timedelta(days=366 if is_persian_leap(year) else 365)
        elif (today - nowruz).days >= length:
            nowruz += datetime.timedelta(days=length)
            year += 1
        else:
            break
    day = (today - nowruz).days
    month = day // 31 + 1 if day < 186 else (day - 186) // 30 + 7
    day = day - (month - 1) * 31 if month <= 7 else day - 186 - (month - 7) * 30
    return "%04d/%02d/%02d" % (year, month, day + 1)


def is_persian_leap(year):
    """The 33-year cycle: every fourth year from 1375 on is leap, the 33rd year starting anew."""
    cycle = (year - 1375) % 33
    return cycle % 4 == 0 and cycle < 29


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        method = url.path.rstrip("/").rsplit("/", 1)[-1]
        fields = urllib.parse.parse_qs(url.query).get("str", [""])[0].split(";")
        data = self.server.data
        if fields[0] != data["words"].get(method):
            self.send_error(403, "Access denied")
            return
        if method == "andgetcall":
            free = [line["number"] for line in data["lines"] if line["free"]]
            if free:
                answer = "LOGok;,;" + "".join(number + ";,;" for number in free)
            else:
                answer = "Message;,;" + data["messages"]["nofree"] + ";"
        elif method == "checktala":
            answer = data["gold"].get(fields[1], "")
        else:  # getmisscall, the only other method with an access word
            serial = fields[1]
            if data["gold"].get(serial, "") < persian_today():
                answer = "Message:" + data["messages"]["notgold"]
            elif serial in self.server.pending:
                answer = "*1"
            else:
                self.server.pending.add(serial)
                answer = "NewMessage:" + data["messages"]["registered"]
        body = ('<?xml version="1.0" encoding="utf-8"?>\r\n<string xmlns="http://tempuri.org/">'
                + escape(answer) + "</string>").encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    # norritia sends its method name in lower case.
    do_get = do_GET


def main():
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    with open(sys.argv[2], encoding="utf-8") as f:
        server.data = json.load(f)
    server.pending = set()
    server.serve_forever()


if __name__ == "__main__":
    main()
