#!/usr/bin/env python3
"""Stand-in for a worker node's Enq-Command API (the server TaldaRen.HttpProxy talks to).

Not the real worker node: it converts nothing. A job it accepts finishes at once, and its output
files are the files found in the job's workdir. State is kept in memory.

Usage: worker_node.py PORT LABEL [SERVICE_ID:TYPE[:CAD_VERSION] ...]
Listens on 127.0.0.1:PORT, prints "listening PORT" once ready, and stops when its standard input
closes.
"""
import json
import os
import sys
import threading
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

PROTOCOL_VERSION = 1


def parse_service(text):
    parts = text.split(":", 2)
    return {"type": parts[1], "service_id": parts[0], "cad_version": parts[2] if len(parts) > 2 else None}


class WorkerNode:
    def __init__(self, label, services):
        self.label = label
        self.services = services
        self.components = {}
        self.lock = threading.Lock()

    def enqueue(self, info):
        service_id = (info.get("service_identifier") or {}).get("service_id")
        if service_id not in [s["service_id"] for s in self.services]:
            return 400, "unknown service: %s" % service_id
        component_uuid = str(uuid.uuid4())
        with self.lock:
            self.components[component_uuid] = {"info": info, "status": "finished"}
        return 200, json.dumps(component_uuid)

    def status(self, component_uuid):
        component = self.components[component_uuid]
        return {"status": component["status"], "result_code": 0, "progress": 100, "error": None,
                "message": "service %s finished" % component["info"]["service_identifier"]["service_id"]}

    def output_file_result(self, component_uuid):
        workdir = self.components[component_uuid]["info"].get("workdir") or ""
        files = []
        for root, dirs, names in os.walk(workdir):
            dirs.sort()
            files += [os.path.join(root, name) for name in sorted(names)]
        logs = [f for f in files if f.endswith(".log")]
        top = [f for f in files if f not in logs and os.path.dirname(f) == os.path.normpath(workdir)]
        main = top[:1]
        others = [f for f in files if f not in logs and f not in main]
        # A job with no other files answers without the otherfiles map.
        return {"mainfile": {"outputfile": main[0]} if main else {},
                "otherfiles": {"outputfile": others} if others else None, "logfiles": {"logfile": logs}}


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    node = None

    def answer(self, code, body):
        data = (body if isinstance(body, str) else json.dumps(body)).encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def known(self, component_uuid):
        if component_uuid in self.node.components:
            return True
        self.answer(404, "unknown component: %s" % component_uuid)
        return False

    def do_GET(self):
        url = urlparse(self.path)
        command = url.path.strip("/")
        component_uuid = parse_qs(url.query).get("component_uuid", [None])[0]
        node = self.node
        if command == "ping":
            self.answer(200, "true")
        elif command == "protocol_version":
            self.answer(200, str(PROTOCOL_VERSION))
        elif command == "queue_size":
            self.answer(200, str(len(node.components)))
        elif command == "static_info":
            self.answer(200, {"label": node.label, "service_list": node.services})
        elif command == "status":
            if self.known(component_uuid):
                self.answer(200, node.status(component_uuid))
        elif command == "output_file_result":
            if self.known(component_uuid):
                self.answer(200, node.output_file_result(component_uuid))
        else:
            self.answer(404, "unknown command: %s" % command)

    def do_POST(self):
        command = urlparse(self.path).path.strip("/")
        length = int(self.headers.get("Content-Length") or 0)
        try:
            body = json.loads(self.rfile.read(length).decode("utf-8"))
        except ValueError:
            return self.answer(400, "invalid body")
        node = self.node
        if command == "enqueue":
            self.answer(*node.enqueue(body))
        elif command == "fetch_work":
            if self.known(body.get("component_uuid")):
                self.answer(200, "true")
        elif command == "terminate":
            uuids = body.get("component_uuid_list") or []
            if all(self.known(u) for u in uuids):
                self.answer(200, "true")
        elif command == "delete_component":
            if self.known(body.get("component_uuid")):
                with node.lock:
                    del node.components[body["component_uuid"]]
                self.answer(200, "true")
        else:
            self.answer(404, "unknown command: %s" % command)

    def log_message(self, *args):
        pass


def main():
    Handler.node = WorkerNode(sys.argv[2], [parse_service(s) for s in sys.argv[3:]])
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    threading.Thread(target=server.serve_forever, daemon=True).start()
    print("listening %d" % server.server_address[1], flush=True)
    sys.stdin.read()
    server.shutdown()


if __name__ == "__main__":
    main()
