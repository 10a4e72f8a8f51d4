"""Stand-in for the cloud platform that the stations report their donors to (CloudPlatform.BaseUrl). It keeps
its own lists by ID number: "Archive" (archives and applications: the stations), "BlackList" (permanent
refusals: the stations) and "NewArchive" (archives on the new platform: the archive id).
GET <list>?idNum=&token= answers {Found, Detail} (401 without a token); POST <list>/Add {IdNum, Detail}
adds to a list, as a station's report does."""

LISTS = {"Archive": {}, "BlackList": {}, "NewArchive": {}}


def ask(name):
    def handler(request):
        if not request.query.get("token"):
            return 401, {"error": "no token"}
        detail = LISTS[name].get(request.query.get("idNum"))
        return {"Found": detail is not None, "Detail": detail or ""}
    return handler


def add(name):
    def handler(request):
        idnum, detail = request.value("IdNum"), request.value("Detail") or ""
        if not idnum:
            return 400, {"error": "IdNum is missing"}
        old = LISTS[name].get(idnum)
        LISTS[name][idnum] = detail if not old else old + "," + detail
        return {"Found": True, "Detail": LISTS[name][idnum]}
    return handler


ROUTES = {}
for _name in LISTS:
    ROUTES["/cloud/" + _name] = ask(_name)
    ROUTES["/cloud/" + _name + "/Add"] = add(_name)
