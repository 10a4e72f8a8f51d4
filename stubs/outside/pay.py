"""Stand-in for the online payment system (PaymentSystemUrl) that a payment's bill is handed to when PaymentSystemIsOpen.
POST SavePayBill {IdNum, TotalFee, StationCode} keeps the bill and answers {code: "1", message: <bill number>}, code
"0" and the reason when a field is missing; GET Bills?IdNum= lists the bills kept of the donor (all without IdNum)."""
import datetime

BILLS = []


def save(request):
    bill = {k: request.value(k) for k in ("IdNum", "TotalFee", "StationCode")}
    if any(v in (None, "") for v in bill.values()):
        return {"code": "0", "message": "IdNum, TotalFee and StationCode are needed"}
    bill["Number"] = len(BILLS) + 1
    bill["Time"] = datetime.datetime.now().isoformat(timespec="seconds")
    BILLS.append(bill)
    return {"code": "1", "message": str(bill["Number"])}


def bills(request):
    idnum = request.value("IdNum")
    return [b for b in BILLS if idnum in (None, b["IdNum"])]


ROUTES = {"/pay/SavePayBill": save, "/pay/Bills": bills}
