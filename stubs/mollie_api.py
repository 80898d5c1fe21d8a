#!/usr/bin/env python3
"""Stands in for the Mollie payments API server, which can't be had here: payments kept in memory,
in camelCase JSON, and a checkout page that sets a payment's status and posts its webhook.
Usage: python3 stubs/mollie_api.py PORT"""
import json, sys, threading, urllib.error, urllib.parse, urllib.request
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PORT = int(sys.argv[1])
STATUSES = ("paid", "canceled", "expired", "failed", "authorized", "pending", "open")
payments = {}
lock = threading.Lock()


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body, content_type="application/json", location=None):
        data = (body if isinstance(body, str) else json.dumps(body)).encode()
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        if location:
            self.send_header("Location", location)
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        if self.path != "/v2/payments":
            return self.answer(404, {"title": "Not Found"})
        if not self.headers.get("Authorization", "").startswith("Bearer "):
            return self.answer(401, {"title": "Unauthorized Request"})
        request = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or "{}")
        amount = request.get("amount") or {}
        if not (amount.get("currency") and amount.get("value") and request.get("description") and request.get("redirectUrl")):
            return self.answer(422, {"title": "amount, description and redirectUrl are required"})
        with lock:
            id = "tr_%d" % (len(payments) + 1)
            payments[id] = dict(request, id=id, status="open",
                                _links={"checkout": {"href": "http://localhost:%d/checkout/%s" % (PORT, id)}})
        self.answer(201, payments[id])

    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        kind, _, id = url.path.strip("/").rpartition("/")
        payment = payments.get(id)
        if payment is None or kind not in ("v2/payments", "checkout"):
            return self.answer(404, {"title": "Not Found"})
        if kind == "v2/payments":
            return self.answer(200, payment)
        query = dict(urllib.parse.parse_qsl(url.query))
        status = query.get("status")
        if status not in STATUSES:
            return self.answer(200, "".join('<a href="?status=%s">%s</a><br>' % (s, s) for s in STATUSES), "text/html")
        payment["status"] = status
        if status == "paid":
            payment["paidAt"] = datetime.now(timezone.utc).isoformat()
            if payment.get("method") == "creditcard":
                payment["details"] = {"cardHolder": query.get("cardHolder"), "cardLabel": query.get("cardLabel"),
                                      "cardNumber": query.get("cardNumber", "")[-4:]}
        if payment.get("webhookUrl"):
            try:
                urllib.request.urlopen(payment["webhookUrl"], urllib.parse.urlencode({"id": id}).encode()).close()
            except urllib.error.URLError as error:  # the buyer is sent back all the same
                print("webhook failed:", error, file=sys.stderr)
        self.answer(302, "", "text/plain", payment["redirectUrl"])


ThreadingHTTPServer(("localhost", PORT), Handler).serve_forever()
