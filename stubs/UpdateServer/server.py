#!/usr/bin/env python3
# Stand-in for the update server. The code does not name the maker's server and it can't be had here;
# the program fetches from the folder URL in genset GENERAL/UpdateSource (FormMain.GetFileFromCyvetix).
# This serves files/ over HTTP on 127.0.0.1 only:
#   updates.xml      the available-updates list FormMain.CheckForUpdates reads (Scripts entries as
#                    UpdateForm takes them: id, version, bip, doc)
#   demo_update.bip  the one package: a zip of demo/demo_manifest.xml and demo/demo.tcl, packed with the
#                    program's own FileEncrypter.PackageEncrypt
#   demo_update.txt  its information text
# Run:  python3 stubs/UpdateServer/server.py [port]     (port 8765 unless given)
# and set  <GENERAL><UpdateSource>http://127.0.0.1:8765/</UpdateSource><AutoUpdate>1</AutoUpdate></GENERAL>
import functools, http.server, os, sys

port = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
folder = os.path.join(os.path.dirname(os.path.abspath(__file__)), "files")
handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=folder)
http.server.ThreadingHTTPServer(("127.0.0.1", port), handler).serve_forever()
