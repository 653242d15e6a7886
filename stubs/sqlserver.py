#!/usr/bin/env python3
# Stand-in for SQL Server for SqlClient, keeping each database in FOLDER/NAME.db (SQLite).
# Start: python3 stubs/sqlserver.py PORT FOLDER
import re, socket, sqlite3, struct, sys, threading

DIALECT = [(r'\[dbo\]\.|\(max\)|NONCLUSTERED|WITH \([^)]*\)|ON \[PRIMARY\]', ''),
           (r'\[int\] IDENTITY\(1,1\)', 'INTEGER'), (r'SELECT TOP (\d+) (.*)', r'SELECT \2 LIMIT \1'),
           (r'datediff\(day, ([^,]+), ', r'-julianday(\1) + julianday('), (r'GETDATE\(\)', "date('now', 'localtime')")]

def done(status, command=0, count=0):
    return struct.pack('<BHHQ', 0xFD, status, command, count)

def run(database, sql):
    for pattern, replacement in DIALECT:
        sql = re.sub(pattern, replacement, sql, flags=re.S)
    try:
        rows = database.execute(sql).rowcount
        return done(0x10, 0xC1 if rows < 0 else 0, max(rows, 0))
    except sqlite3.Error as error:
        message = str(error).encode('utf-16le')
        token = struct.pack('<IBBH', 0, 1, 16, len(message) // 2) + message + bytes(6)
        return b'\xaa' + struct.pack('<H', len(token)) + token + done(2)

def serve(client, folder):
    data, stream = b'', client.makefile('rb')
    while head := stream.read(8):
        data += stream.read(struct.unpack('>H', head[2:4])[0] - 8)
        if not head[1] & 1:
            continue
        if head[0] == 0x12:
            body = struct.pack('>BHHBHHB', 0, 11, 6, 1, 17, 1, 0xFF) + bytes(6) + b'\2'
        elif head[0] == 0x10:
            offset, length = struct.unpack('<HH', data[68:72])
            name = data[offset:offset + 2 * length].decode('utf-16le')
            database = sqlite3.connect(f'{folder}/{name}.db', isolation_level=None)
            body = b'\xad\x0a\0\1\x74\0\0\4' + bytes(5) + done(0)
        else:
            body = run(database, data[struct.unpack('<I', data[:4])[0]:].decode('utf-16le'))
        client.sendall(struct.pack('>BBH4x', 4, 1, len(body) + 8) + body)
        data = b''

server = socket.create_server(('127.0.0.1', int(sys.argv[1])))
while True:
    threading.Thread(target=serve, args=(server.accept()[0], sys.argv[2]), daemon=True).start()
