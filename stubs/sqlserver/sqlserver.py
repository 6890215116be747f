#!/usr/bin/env python3
# Stand-in for SQL Server, which can't be had here: a small TDS 7.4 server that hands the SQL on to SQLite.
# python3 sqlserver.py FILE.sql...  runs each file's batches (separated by GO lines), then serves on 127.0.0.1:
# TCP 1433 (TDS: PRELOGIN without encryption, LOGIN7, SQL batches, RPC of sp_executesql and of the procedures
# made by CREATE PROCEDURE) and UDP 1434 (SQL Server Browser, so that .\INSTANCE names reach TCP 1433).
import re, socketserver, sqlite3, struct, sys, threading

db = sqlite3.connect(':memory:', check_same_thread=False, isolation_level=None)
lock = threading.Lock()
procedures = {}
COLLATION = bytes.fromhex('0904d00034')


def execute(sql, params={}):
    """Runs one statement; returns (names, rows) for a result set, else (None, rowcount)."""
    sql = re.sub(r'(?m)^\s*--.*$', '', sql)
    proc = re.match(r'(?is)\s*create\s+proc(?:edure)?\s+(\S+).*?\bas\s(.*)', sql)
    if proc:
        procedures[proc.group(1).lower().replace('dbo.', '')] = proc.group(2)
        return None, 0
    if re.match(r'(?i)\s*(use|create\s+database)\s', sql):
        return None, 0
    with lock:
        cursor = db.execute(sql, params)
        if cursor.description is None:
            return None, cursor.rowcount
        return [d[0] for d in cursor.description], cursor.fetchall()


def us_varchar(text, size=2):
    return len(text).to_bytes(size, 'little') + text.encode('utf-16-le')


def done(token, status, count):
    return struct.pack('<BHHQ', token, status, 0, count)


def result(names, rows):
    kinds = []
    for i in range(len(names)):
        values = [row[i] for row in rows if row[i] is not None]
        kinds.append(int if values and all(type(v) is int for v in values)
                     else float if values and all(type(v) in (int, float) for v in values) else str)
    out = b'\x81' + struct.pack('<H', len(names))
    for name, kind in zip(names, kinds):
        out += struct.pack('<IH', 0, 1) + {int: b'\x26\x08', float: b'\x6d\x08',
                                            str: b'\xe7\x40\x1f' + COLLATION}[kind] + us_varchar(name, 1)
    for row in rows:
        out += b'\xd1'
        for value, kind in zip(row, kinds):
            if value is None:
                out += b'\xff\xff' if kind is str else b'\x00'
            elif kind is str:
                text = str(value).encode('utf-16-le')
                out += struct.pack('<H', len(text)) + text
            else:
                out += b'\x08' + (struct.pack('<q', value) if kind is int else struct.pack('<d', value))
    return out


def read_value(data, pos):
    """Reads an RPC parameter's TYPE_INFO and value, INTN or (N)VARCHAR; returns (value, pos)."""
    kind = data[pos]
    if kind == 0x26:
        size = data[pos + 2]
        return int.from_bytes(data[pos + 3:pos + 3 + size], 'little', signed=True) if size else None, pos + 3 + size
    pos += 8  # type, maxlen, collation
    size = struct.unpack_from('<H', data, pos)[0]
    if size == 0xffff:
        return None, pos + 2
    return data[pos + 2:pos + 2 + size].decode('utf-16-le' if kind == 0xe7 else 'cp1252'), pos + 2 + size


def rpc(data):
    pos = struct.unpack_from('<I', data)[0]
    size = struct.unpack_from('<H', data, pos)[0]
    if size == 0xffff:
        name, pos = 'sp_executesql', pos + 4
    else:
        name, pos = data[pos + 2:pos + 2 + 2 * size].decode('utf-16-le'), pos + 2 + 2 * size
    pos += 2
    params = []
    while pos < len(data):
        size = data[pos]
        key = data[pos + 1:pos + 1 + 2 * size].decode('utf-16-le').lstrip('@')
        value, pos = read_value(data, pos + 2 + 2 * size)
        params.append((key, value))
    if name.lower() == 'sp_executesql':
        return execute(params[0][1], dict(params[2:]))
    return execute(procedures[name.lower().replace('dbo.', '')], dict(params))


def answer(kind, data):
    if kind == 0x12:  # PRELOGIN: version 9.0, encryption not supported
        return bytes.fromhex('00000b0006' '0100110001' 'ff' '090000000000' '02')
    if kind == 0x10:  # LOGIN7: any user
        env = b'\x07\x05' + COLLATION + b'\x00'
        ack = b'\x01\x74\x00\x00\x04' + us_varchar('sqlserver.py', 1) + b'\x09\x00\x00\x00'
        return (b'\xe3' + struct.pack('<H', len(env)) + env + b'\xad' + struct.pack('<H', len(ack)) + ack
                + done(0xfd, 0, 0))
    try:
        if kind == 0x01:
            names, rows = execute(data[struct.unpack_from('<I', data)[0]:].decode('utf-16-le'))
        else:
            names, rows = rpc(data)
    except (sqlite3.Error, KeyError) as error:
        # number, state, class 16, message, server, no procedure name, line 0
        body = struct.pack('<IBB', 50000, 1, 16) + us_varchar(str(error)) + us_varchar('sqlserver.py', 1) + b'\x00' * 5
        return b'\xaa' + struct.pack('<H', len(body)) + body + done(0xfd, 2, 0)
    out = b'' if names is None else result(names, rows)
    count = rows if names is None else len(rows)
    if kind == 0x01:
        return out + done(0xfd, 0x10, count)
    return out + done(0xff, 0x10, count) + b'\x79\x00\x00\x00\x00' + done(0xfe, 0, 0)


class Connection(socketserver.BaseRequestHandler):
    def handle(self):
        stream = self.request.makefile('rb')
        while True:
            data, status = b'', 0
            while not status & 1:
                header = stream.read(8)
                if len(header) < 8:
                    return
                kind, status, size = struct.unpack('>BBH', header[:4])
                data += stream.read(size - 8)
            out = answer(kind, data)
            for start in range(0, len(out), 4088):
                chunk = out[start:start + 4088]
                last = start + 4088 >= len(out)
                self.request.sendall(struct.pack('>BBHHBB', 4, last, len(chunk) + 8, 0, 1, 0) + chunk)


class Browser(socketserver.BaseRequestHandler):
    def handle(self):
        name = self.request[0][1:].rstrip(b'\x00').decode()
        text = 'ServerName;localhost;InstanceName;%s;IsClustered;No;Version;9.00.5000.00;tcp;1433;;' % name
        self.request[1].sendto(b'\x05' + struct.pack('<H', len(text)) + text.encode(), self.client_address)


if __name__ == '__main__':
    for path in sys.argv[1:]:
        for batch in re.split(r'(?im)^\s*GO\s*$', open(path).read()):
            if batch.strip():
                execute(batch)
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    tcp = socketserver.ThreadingTCPServer(('127.0.0.1', 1433), Connection)
    threading.Thread(target=socketserver.UDPServer(('127.0.0.1', 1434), Browser).serve_forever, daemon=True).start()
    print('listening on 127.0.0.1:1433', flush=True)
    tcp.serve_forever()
