"""Stand-in for the fingerprint API (Finger.ValidAPI), one list of templates per station (Org): PUT keeps
[{IdNum, Name, Value, Org}], DELETE removes [{IdNum, Name, Org}], POST {Name, Value, Org} answers "true"
when the station already keeps that template (a donor enrolled twice), else "false"."""

FINGERS = {}  # (org, idNum, name) -> template


def finger(request):
    body = request.json
    if request.method == "POST":
        if not isinstance(body, dict) or not body.get("Value"):
            return 400, "no template"
        return "true" if any(k[0] == body.get("Org") and v == body["Value"] for k, v in FINGERS.items()) else "false"
    for f in body if isinstance(body, list) else []:
        key = (f.get("Org"), f.get("IdNum"), f.get("Name"))
        if request.method == "PUT":
            FINGERS[key] = f.get("Value")
        elif request.method == "DELETE":
            FINGERS.pop(key, None)
    return "ok"


ROUTES = {"/finger": finger}
