"""Stand-in for the calling (queue number) system of the station's rooms (Calling.BaseUrl). It keeps a queue a
room ("<station>_Exam", "<station>_Plasma" ...) and numbers the day's arrivals of each room from 1.
POST queue/Add {NowRoom|prefix, name, GuId|uid, Token|token} puts the donor at the end of the room's queue
and answers {code: "1", message: <number>}; POST queue/ConfirmForStation {Queue|queue, Params|confirmValue,
NextQueue, Token|token} takes the donor out of the queue (and into NextQueue when given); POST queue/Waiting
{Queue, Token} answers how many wait in the room. code "0" and the reason when the request can't be done."""
import datetime

QUEUES = {}
NUMBERS = {}


def enqueue(room, uid, name):
    key = (room, datetime.date.today())
    NUMBERS[key] = NUMBERS.get(key, 0) + 1
    QUEUES.setdefault(room, []).append({"number": NUMBERS[key], "uid": uid, "name": name})
    return NUMBERS[key]


def add(request):
    room, uid = request.value("NowRoom") or request.value("prefix"), request.value("GuId") or request.value("uid")
    if not (request.value("Token") or request.value("token")):
        return {"code": "0", "message": "no token"}
    if not room or not uid:
        return {"code": "0", "message": "room or donor is missing"}
    return {"code": "1", "message": str(enqueue(room, uid, request.value("name") or ""))}


def confirm(request):
    room, uid = request.value("Queue") or request.value("queue"), request.value("Params") or request.value("confirmValue")
    if not (request.value("Token") or request.value("token")):
        return {"code": "0", "message": "no token"}
    waiting = [e for e in QUEUES.get(room, []) if e["uid"] == uid]
    if not waiting:
        return {"code": "0", "message": "not in the queue"}
    QUEUES[room].remove(waiting[0])
    following = request.value("NextQueue")
    return {"code": "1", "message": str(enqueue(following, uid, waiting[0]["name"])) if following else ""}


def waiting(request):
    if not (request.value("Token") or request.value("token")):
        return {"code": "0", "message": "no token"}
    return {"code": "1", "message": str(len(QUEUES.get(request.value("Queue") or request.value("queue"), [])))}


ROUTES = {"/calling/queue/Add": add, "/calling/queue/ConfirmForStation": confirm, "/calling/queue/Waiting": waiting}
