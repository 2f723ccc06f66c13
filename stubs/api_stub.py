# Stand-in for Google's and Imgur's servers and sign-in pages: python3 stubs/api_stub.py COMMAND...
import json, os, re, secrets, subprocess, sys, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, urlencode

codes, refreshes, tokens, files, blobs = set(), {}, {}, {}, {}
new_id = lambda: secrets.token_urlsafe(9)


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def reply(self, status, body, location=None):
        body = body if type(body) is bytes else json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Length", len(body))
        location and self.send_header("Location", location)
        self.end_headers()
        self.wfile.write(body)

    def imgur(self, status, data):
        self.reply(status, dict(data=data))

    def error(self, status, message):
        if self.path[:3] in ("/3/", "/oa"):
            return self.imgur(status, dict(error=message, request=self.path, method=self.command))
        self.reply(status, dict(error=dict(code=status, message=message)))

    def parts(self):
        boundary = b"--" + re.search('boundary="?([^";]+)', self.headers["Content-Type"])[1].encode()
        return [(head, data[:-2]) for head, _, data in (p.partition(b"\r\n\r\n") for p in self.body.split(boundary)[1:-1])]

    def new_file(self, name, mimeType="image", parents=None, data=b""):
        id, host = new_id(), "http://" + self.headers["Host"]
        blobs[id] = data
        files[id] = dict(id=id, name=name, mimeType=mimeType, parents=parents, webViewLink=f"{host}/file/d/{id}/view", webContentLink=f"{host}/uc?id={id}&export=download")
        return files[id]

    def do_GET(self):
        path, _, query = self.path.partition("?")
        q, auth = dict(parse_qsl(query)), self.headers["Authorization"] or ""
        self.body = self.rfile.read(int(self.headers["Content-Length"] or 0))
        form = dict(parse_qsl(self.body.decode("latin-1")))
        user = tokens.get(auth[7:]) if auth[:7] == "Bearer " else None
        if path in ("/o/oauth2/v2/auth", "/oauth2/authorize"):
            codes.add(code := new_id())
            return self.reply(302, b"", q.get("redirect_uri", "http://localhost") + "?" + urlencode(dict(code=code, state=q.get("state", ""))))
        if path in ("/token", "/oauth2/token"):
            refresh = form.get("refresh_token", new_id())
            if form.get("code") in codes or refresh in refreshes and form.get("grant_type") == "refresh_token":
                codes.discard(form.get("code"))
                tokens[access := new_id()] = refreshes[refresh] = refreshes.get(refresh, form.get("client_id"))
                return self.reply(200, dict(access_token=access, refresh_token=refresh))
            if path == "/token":
                return self.reply(400, dict(error_description="Bad Request"))
            return self.error(400, "Invalid grant")
        if path == "/uc" and q.get("id") in blobs:
            return self.reply(200, blobs[q["id"]])
        if path == "/3/image" and (user or auth[:10] == "Client-ID "):
            image = b"".join(data for head, data in self.parts() if re.search(rb'name="?image\b', head))
            if not image:
                return self.error(400, "No image data was sent to the upload api")
            file = self.new_file("image", data=image)
            return self.imgur(200, dict(id=file["id"], link=file["webContentLink"].split("&")[0]))
        if not user:
            return self.error(403 if path[:3] == "/3/" else 401, "The access token provided is invalid.")
        if path == "/3/account/me":
            return self.imgur(200, dict(id=user))
        if path == "/drive/v3/about":
            return self.reply(200, dict(user=dict(displayName=user)))
        if path == "/drive/v3/files" and self.command == "GET":
            name = re.search("name='([^']*)'", q["q"])[1]
            return self.reply(200, dict(files=[f for f in files.values() if f["mimeType"].endswith("folder") and f["name"] == name]))
        if path == "/drive/v3/files":
            return self.reply(200, self.new_file(**json.loads(self.body)))
        if path.endswith("/permissions") and path[16:-12] in files:
            return self.reply(200, {})
        if path == "/upload/drive/v3/files":
            (_, meta), (_, data) = self.parts()
            return self.reply(200, self.new_file(data=data, **json.loads(meta)))
        self.error(404, "Not found")

    do_POST = do_GET


server = ThreadingHTTPServer(("127.0.0.1", 0), Handler)
threading.Thread(target=server.serve_forever, daemon=True).start()
os.environ["API_STUB_URL"] = f"http://127.0.0.1:{server.server_port}"
sys.exit(subprocess.call(sys.argv[1:]))
