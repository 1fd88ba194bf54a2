#!/usr/bin/env python3
# Stand-in for the ObdeNix update server: HTTPS on 127.0.0.1:19178 with setup.sh's certificate. Usage:
# update_server.py RELEASE_FOLDER; release-<app_type>.json there names the release, its installer lies beside it.
import json, os, ssl, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, urlsplit

folder = sys.argv[1]
infos = {}


class Handler(BaseHTTPRequestHandler):
    def reply(self, body):
        self.send_response(200)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        if self.path != '/api/app/info':
            return self.send_error(404)
        info = json.loads(self.rfile.read(int(self.headers['Content-Length'])))
        infos[info['client_id']] = info
        print('info', json.dumps(info), flush=True)
        self.reply(b'{"status":200}')

    def do_GET(self):
        url = urlsplit(self.path)
        name = os.path.join(folder, os.path.basename(url.path))
        if url.path == '/api/app/updater':
            query = dict(parse_qsl(url.query, keep_blank_values=True))
            print('query', json.dumps(query), flush=True)
            name = os.path.join(folder, 'release-%s.json' % os.path.basename(query.get('app_type', '')))
            answer = {'status': 500 if query.get('id') not in infos else 200 if os.path.isfile(name) else 404}
            if answer['status'] == 200:
                with open(name) as f:
                    release = json.load(f)
                answer.update(version=release['version'], changelog=release.get('changelog'),
                              url='https://%s/download/%s' % (self.headers['Host'], release['installer']),
                              mandatory={'value': release['mandatory'], 'mode': release.get('mode', 0)},
                              width=release.get('width'), height=release.get('height'))
            return self.reply(json.dumps(answer).encode())
        if not url.path.startswith('/download/') or not os.path.isfile(name):
            return self.send_error(404)
        with open(name, 'rb') as f:
            self.reply(f.read())


server = ThreadingHTTPServer(('127.0.0.1', 19178), Handler)
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain('/usr/local/share/ca-certificates/updates.example.crt', '/etc/ssl/private/updates.example.key')
server.socket = context.wrap_socket(server.socket, server_side=True)
print('serving', folder, flush=True)
server.serve_forever()
