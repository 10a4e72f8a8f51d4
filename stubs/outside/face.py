"""Stand-in for the face-picture service behind FaceService (Face.BaseUrl): InsertPic keeps a picture
(Base64) by ID number and type with the day it came; GetPicture answers the latest one of the ID number and
type (of that day when a date is asked), with the URL where Picture gives it back; type Face (0) asks for the
latest picture of the ID number whatever its type."""
import base64, datetime

PICTURES = []  # (idNum, type, day, base64)


def insert(request):
    body = request.json if isinstance(request.json, dict) else {}
    if not body.get("IdNum") or not body.get("Base64"):
        return {"Success": False, "Path": ""}
    PICTURES.append((body["IdNum"], str(body.get("Type")), datetime.date.today().isoformat(), body["Base64"]))
    return {"Success": True, "Path": "http://127.0.0.1:8070/face/Picture?id=%d" % (len(PICTURES) - 1)}


def get(request):
    q = request.query
    for i in range(len(PICTURES) - 1, -1, -1):
        idnum, kind, day, data = PICTURES[i]
        if idnum == q.get("idNum") and q.get("type") in (kind, "0") and q.get("date") in (None, day):
            return {"Success": True, "Base64": data, "Path": "http://127.0.0.1:8070/face/Picture?id=%d" % i}
    return {"Success": False}


def picture(request):
    i = request.query.get("id", "")
    return base64.b64decode(PICTURES[int(i)][3]) if i.isdigit() and int(i) < len(PICTURES) else (404, {"error": "no such picture"})


ROUTES = {"/face/InsertPic": insert, "/face/GetPicture": get, "/face/Picture": picture}
