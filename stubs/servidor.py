# Stand-in for the EvveLia app server, which can't be had here: serves a folder whose subfolders
# are app versions (the newest has the greatest name). Use: python3 servidor.py FOLDER [PORT]
import json, os, sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import unquote

raiz = sys.argv[1]

def ultima():
    return max(d for d in os.listdir(raiz) if os.path.isdir(os.path.join(raiz, d)))

class Servidor(BaseHTTPRequestHandler):
    def responder(self, codigo, cuerpo=b""):
        self.send_response(codigo)
        self.send_header("Content-Length", str(len(cuerpo)))
        self.end_headers()
        self.wfile.write(cuerpo)

    def do_POST(self):
        self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if self.path != "/rest3/app/version":
            return self.responder(404)
        id = ultima()
        base = os.path.join(raiz, id)
        archivos = ["/" + os.path.relpath(os.path.join(d, f), base).replace(os.sep, "/")
                    for d, _, fs in os.walk(base) for f in fs]
        self.responder(200, json.dumps({"mensaje": "OK", "id": id, "archivos": archivos}).encode())

    def do_GET(self):
        ruta = os.path.join(raiz, ultima(), unquote(self.path[3:]))
        if not self.path.startswith("/m/") or not os.path.isfile(ruta):
            return self.responder(404)
        with open(ruta, "rb") as f:
            self.responder(200, f.read())

HTTPServer(("127.0.0.1", int(sys.argv[2]) if len(sys.argv) > 2 else 8080), Servidor).serve_forever()
