#!/usr/bin/env python3
"""Stand-in for SQL Server, for tries and tests here: speaks enough TDS for SqlClient's login,
its SQL batches and its parameterised commands (sp_executesql), and runs their SQL on a SQLite file.
Usage: python3 stubs/sqlserver.py PORT DBFILE"""
import socketserver, sqlite3, struct, sys


def utf16(text):
    return text.encode('utf-16-le')


def done(count, status=0x10):
    return struct.pack('<BHHQ', 0xFD, status, 0, count)


def error(message):
    body = struct.pack('<IBBH', 50000, 1, 16, len(message)) + utf16(message) + b'\0\0' + struct.pack('<I', 1)
    return b'\xAA' + struct.pack('<H', len(body)) + body + done(0, 0x02)


def login_ack():
    name = utf16('sqlite')
    ack = b'\x01\x74\x00\x00\x04' + bytes([len(name) // 2]) + name + bytes(4)
    collation = b'\xE3\x08\x00\x07\x05\x09\x04\xD0\x00\x34\x00'
    return b'\xAD' + struct.pack('<H', len(ack)) + ack + collation + done(0)


def rpc_params(data, pos):
    """Yields (name, value) of each parameter of an RPC, NVARCHAR and INTN values alone."""
    while pos < len(data):
        size = data[pos]
        name = data[pos + 1:pos + 1 + 2 * size].decode('utf-16-le')
        kind = data[pos + 2 + 2 * size]
        pos += 3 + 2 * size
        if kind == 0xE7:
            size = struct.unpack_from('<H', data, pos + 7)[0]
            pos += 9
            value = None if size == 0xFFFF else data[pos:pos + size].decode('utf-16-le')
        elif kind == 0x26:
            size = data[pos + 1]
            pos += 2
            value = int.from_bytes(data[pos:pos + size], 'little', signed=True) if size else None
        else:
            raise ValueError('parameter type 0x%02X is not supported' % kind)
        pos += 0 if value is None else size
        yield name, value


class Session(socketserver.StreamRequestHandler):
    def handle(self):
        db = sqlite3.connect(sys.argv[2], isolation_level=None)
        while True:
            kind, data, last = 0, b'', 0
            while not last:
                head = self.rfile.read(8)
                if len(head) < 8:
                    return
                kind, status, length = struct.unpack('>BBH', head[:4])
                data += self.rfile.read(length - 8)
                last = status & 1
            reply = self.answer(kind, data, db)
            self.wfile.write(struct.pack('>BBHHBB', 4, 1, len(reply) + 8, 0, 1, 0) + reply)

    def answer(self, kind, data, db):
        if kind == 0x12:  # PRELOGIN: VERSION 15.0, ENCRYPTION not supported
            return b'\x00\x00\x0B\x00\x06\x01\x00\x11\x00\x01\xFF' + b'\x0F\x00\x07\xD0\x00\x00' + b'\x02'
        if kind == 0x10:
            return login_ack()
        data = data[struct.unpack_from('<I', data)[0]:]  # past ALL_HEADERS
        try:
            if kind == 0x01:
                cursor = db.execute(data.decode('utf-16-le'))
            else:  # RPC sp_executesql: statement, declarations, then the values
                values = list(rpc_params(data, 6))
                cursor = db.execute(values[0][1], {name[1:]: value for name, value in values[2:]})
            return done(max(cursor.rowcount, 0))
        except (sqlite3.Error, ValueError) as e:
            return error(str(e))


socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(('127.0.0.1', int(sys.argv[1])), Session).serve_forever()
