"""Stand-in for the plasma-card picture service behind UploadService (PlasmaCardPic.BaseUrl): InsertPlasmaPic
keeps one picture (Base64) per ID number, GetPlasmaPic gives it back."""

CARDS = {}


def insert(request):
    body = request.json if isinstance(request.json, dict) else {}
    if not body.get("IdNum") or not body.get("Base64"):
        return {"Success": False}
    CARDS[body["IdNum"]] = body["Base64"]
    return {"Success": True}


def get(request):
    data = CARDS.get(request.query.get("idNum"))
    return {"Success": data is not None, "Base64": data}


ROUTES = {"/plasmacard/InsertPlasmaPic": insert, "/plasmacard/GetPlasmaPic": get}
