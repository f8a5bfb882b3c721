#!/usr/bin/env python3
"""Stand-in for Folio's update server, for trying the update check and download on this machine.

Usage: release.py FOLIO_EXE VERSION [PORT]

Writes release.zip (with Folio.exe at its root) and release.json (the version, a downloadUrl on
127.0.0.1, and the sha256 and bytes of the zip) beside this script, then serves this folder on
127.0.0.1:PORT (default 8770) with python3's http.server until stopped.
"""
import functools
import hashlib
import http.server
import json
import os
import sys
import zipfile

exe, version = sys.argv[1], sys.argv[2]
port = int(sys.argv[3]) if len(sys.argv) > 3 else 8770
here = os.path.dirname(os.path.abspath(__file__))
archive = os.path.join(here, 'release.zip')
with zipfile.ZipFile(archive, 'w', zipfile.ZIP_DEFLATED) as z:
    z.write(exe, 'Folio.exe')
with open(archive, 'rb') as f:
    data = f.read()
with open(os.path.join(here, 'release.json'), 'w') as f:
    json.dump({'version': version, 'downloadUrl': f'http://127.0.0.1:{port}/release.zip',
               'sha256': hashlib.sha256(data).hexdigest(), 'bytes': len(data)}, f)
print(f'Serving release {version} at http://127.0.0.1:{port}/release.json')
handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=here)
http.server.ThreadingHTTPServer(('127.0.0.1', port), handler).serve_forever()
