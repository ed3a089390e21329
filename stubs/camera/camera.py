#!/usr/bin/python3
"""Stand-in for an IP camera (not a real camera): serves one still image, a grey 280x360 PNG,
at http://127.0.0.1:<port>/snapshot (default port 8091), the URL stored for the camera in the
table Kamery. Started by start.sh."""
import http.server
import struct
import sys
import zlib

WIDTH, HEIGHT = 280, 360


def png():
    def chunk(kind, data):
        return struct.pack('>I', len(data)) + kind + data + struct.pack('>I', zlib.crc32(kind + data) & 0xffffffff)
    rows = b''.join(b'\x00' + bytes([160, 160, 160]) * WIDTH for _ in range(HEIGHT))
    return (b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', WIDTH, HEIGHT, 8, 2, 0, 0, 0))
            + chunk(b'IDAT', zlib.compress(rows)) + chunk(b'IEND', b''))


IMAGE = png()


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        if self.path.split('?')[0] != '/snapshot':
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header('Content-Type', 'image/png')
        self.send_header('Content-Length', str(len(IMAGE)))
        self.end_headers()
        self.wfile.write(IMAGE)


if __name__ == '__main__':
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8091
    http.server.HTTPServer(('127.0.0.1', port), Handler).serve_forever()
