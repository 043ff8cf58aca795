#!/usr/bin/env python3
"""Stand-in for the accounting product's SQL Server, for norritia's tests and sample start.

Usage: sql_server.py PORT DATA.json
Speaks enough TDS 7.4 on 127.0.0.1:PORT, with no encryption, for the SqlClient that Mono ships:
a login is accepted only with a user, password and database from the data file; then it runs the
statements norritia's getconfserial sends (database master key, certificate and symmetric key,
and the query of the conf table's serial) against that database's data, and refuses any other.
Certificates and keys made by its statements last while the stand-in runs; an opened master key
or symmetric key lasts for the session, until the client resets a pooled connection.
"""
import json
import re
import socketserver
import struct
import sys

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # SQL_Latin1_General_CP1_CI_AS


def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def token(kind, body):
    return bytes([kind]) + struct.pack("<H", len(body)) + body


def done(status=0, count=0):
    return struct.pack("<BHHQ", 0xFD, status, 0, count)


def error(number, message, severity=16):
    body = (struct.pack("<iBB", number, 1, severity) + struct.pack("<H", len(message))
            + message.encode("utf-16-le") + b_varchar("stand-in") + b_varchar("") + struct.pack("<i", 1))
    return token(0xAA, body) + done(0x02)


def rows(column, values):
    """One NVARCHAR(30) column and its rows, None standing for NULL."""
    out = (b"\x81" + struct.pack("<H", 1) + struct.pack("<IH", 0, 1) + b"\xE7" + struct.pack("<H", 60)
           + COLLATION + b_varchar(column))
    for value in values:
        data = value.encode("utf-16-le") if value is not None else None
        out += b"\xD1" + (struct.pack("<H", len(data)) + data if data is not None else b"\xFF\xFF")
    return out + done(0x10, len(values))


class Session(socketserver.BaseRequestHandler):
    def handle(self):
        self.database = None
        self.reset()
        while True:
            message = self.receive()
            if message is None:
                return
            kind, status, body = message
            if kind == 0x12:
                self.send(self.prelogin())
            elif kind == 0x10:
                answer = self.login(body)
                self.send(answer)
                if self.database is None:
                    return
            elif kind == 0x01 and self.database is not None:
                if status & 0x08:
                    self.reset()
                sql = body[struct.unpack_from("<I", body)[0]:].decode("utf-16-le")
                self.send(self.run(sql.strip()))
            else:
                return

    def reset(self):
        self.master_key_open = False
        self.open_keys = set()

    def receive(self):
        """One message, joined from its packets: (type, status of its first packet, data)."""
        kind = first_status = None
        data = b""
        while True:
            header = self.read(8)
            if header is None:
                return None
            packet_type, status, length = struct.unpack(">BBH", header[:4])
            body = self.read(length - 8)
            if body is None:
                return None
            if kind is None:
                kind, first_status = packet_type, status
            data += body
            if status & 0x01:
                return kind, first_status, data

    def read(self, count):
        data = b""
        while len(data) < count:
            chunk = self.request.recv(count - len(data))
            if not chunk:
                return None
            data += chunk
        return data

    def send(self, data):
        for at in range(0, len(data), 4088):
            part = data[at:at + 4088]
            last = 1 if at + 4088 >= len(data) else 0
            self.request.sendall(struct.pack(">BBHHBB", 0x04, last, len(part) + 8, 0, 1, 0) + part)

    def prelogin(self):
        # Version, encryption not supported, instance accepted, no thread id, no MARS.
        options = [(0, bytes([11, 0, 0, 0, 0, 0])), (1, b"\x02"), (2, b"\x00"), (3, b""), (4, b"\x00")]
        offset = 5 * len(options) + 1
        head = tail = b""
        for number, value in options:
            head += struct.pack(">BHH", number, offset + len(tail), len(value))
            tail += value
        return head + b"\xFF" + tail

    def login(self, body):
        def field(at):
            offset, chars = struct.unpack_from("<HH", body, at)
            return body[offset:offset + 2 * chars]
        user = field(40).decode("utf-16-le")
        # The client swaps each password byte's nibbles and XORs it with 0xA5.
        password = bytes(((b ^ 0xA5) << 4 & 0xF0) | ((b ^ 0xA5) >> 4) for b in field(44)).decode("utf-16-le")
        database = field(68).decode("utf-16-le")
        data = self.server.data
        if data["logins"].get(user) != password or database not in data["databases"]:
            return error(18456, "Login failed for user '%s'." % user, 14)
        self.database = database
        return (token(0xE3, b"\x01" + b_varchar(database) + b_varchar("master"))
                + token(0xAD, b"\x01" + bytes([0x74, 0, 0, 4]) + b_varchar("SQL Server stand-in") + bytes([11, 0, 0, 0]))
                + done())

    def run(self, sql):
        db = self.server.data["databases"][self.database]
        made = self.server.made.setdefault(self.database, {"certificates": set(), "keys": {}})
        match = re.fullmatch(r"OPEN MASTER KEY DECRYPTION BY PASSWORD\s*=\s*'(.*)'", sql, re.I | re.S)
        if match:
            if match.group(1) != db["masterkey"]:
                return error(15313, "The key is not encrypted using the specified decryptor.")
            self.master_key_open = True
            return done()
        match = re.fullmatch(r"IF NOT EXISTS\s*\(SELECT \* FROM sys\.certificates WHERE name\s*=\s*'(\w+)'\)\s*"
                             r"CREATE CERTIFICATE (\w+) WITH SUBJECT\s*=\s*'.*'", sql, re.I | re.S)
        if match:
            if match.group(1) not in made["certificates"]:
                if not self.master_key_open:
                    return error(15581, "Please create a master key in the database or open the master key "
                                        "in the session before performing this operation.")
                made["certificates"].add(match.group(2))
            return done()
        match = re.fullmatch(r"IF NOT EXISTS\s*\(SELECT \* FROM sys\.symmetric_keys WHERE name\s*=\s*'(\w+)'\)\s*"
                             r"CREATE SYMMETRIC KEY (\w+) WITH ALGORITHM\s*=\s*\w+ ENCRYPTION BY CERTIFICATE (\w+)",
                             sql, re.I | re.S)
        if match:
            if match.group(1) not in made["keys"]:
                if match.group(3) not in made["certificates"]:
                    return error(15151, "Cannot find the certificate '%s', because it does not exist or you "
                                        "do not have permission." % match.group(3))
                made["keys"][match.group(2)] = match.group(3)
            return done()
        match = re.fullmatch(r"OPEN SYMMETRIC KEY (\w+) DECRYPTION BY CERTIFICATE (\w+)", sql, re.I)
        if match:
            if made["keys"].get(match.group(1)) != match.group(2):
                return error(15151, "Cannot find the symmetric key '%s', because it does not exist or you "
                                    "do not have permission." % match.group(1))
            if not self.master_key_open:
                return error(15581, "Please create a master key in the database or open the master key "
                                    "in the session before performing this operation.")
            self.open_keys.add(match.group(1))
            return done()
        match = re.fullmatch(r"select CONVERT\(nvarchar, DecryptByKey\((\w+)\)\) as '(\w+)'\s+from (\w+) "
                             r"where len\((\w+)\)>0", sql, re.I)
        if match and match.group(3) in db:
            found = [row for row in db[match.group(3)] if row.get(match.group(4))]
            return rows(match.group(2), [row[match.group(1)][:30] if self.open_keys else None for row in found])
        return error(102, "The stand-in does not run this statement: " + sql)


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


def main():
    server = Server(("127.0.0.1", int(sys.argv[1])), Session)
    with open(sys.argv[2], encoding="utf-8") as f:
        server.data = json.load(f)
    server.made = {}
    server.serve_forever()


if __name__ == "__main__":
    main()
