"""Stand-in for the photo storage (RequestStorage.BaseUrl): "Base64" keeps a posted picture and answers its
URL, "File" gives it back. The callers name the picture's fields differently (Data, fileBase64, base64Str or
base64; IdNumber, Idnum or fileName), so any of them is taken, whatever its case."""
import base64, binascii, uuid

FILES = {}


def _field(request, *names):
    body = {k.lower(): v for k, v in (request.json if isinstance(request.json, dict) else {}).items()}
    return next((body[n.lower()] for n in names if body.get(n.lower())), None)


def save(request):
    try:
        picture = base64.b64decode(_field(request, "Data", "fileBase64", "base64Str", "base64") or "", validate=True)
    except (binascii.Error, ValueError):
        picture = b""
    if not picture:
        return {"Message": "没有图片", "Url": None}
    name = "%s-%s" % (_field(request, "IdNumber", "Idnum", "fileName") or "photo", uuid.uuid4().hex[:8])
    FILES[name] = picture
    return {"Message": "ok", "Url": "http://127.0.0.1:8070/storage/File?name=" + name}


def file(request):
    picture = FILES.get(request.query.get("name"))
    return picture if picture is not None else (404, {"error": "no such file"})


ROUTES = {"/storage/Base64": save, "/storage/File": file}
