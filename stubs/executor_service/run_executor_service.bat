#!/usr/bin/env python3
"""Stand-in for the executor service (the Ruby helper that ExecutorService.ExecutorServiceProxy
starts and talks to over a named pipe). It runs no Ruby and converts nothing.

Arguments, as the proxy gives them: PIPE_NAME LOG_DIR TIMESTAMP CUSTOM_COMPONENT_DIR DEFINITION_DIR
and the redirections `1>>LOG_FILE 2>>&1`, which this stand-in carries out itself (there is no shell).

It serves the pipe (.NET's Unix socket $TMPDIR/CoreFxPipe_PIPE_NAME), one JSON request per
connection: Convert answers "Succeeded" when its input file exists and an error naming the file
otherwise; Terminate ends the process. It also ends when the process that started it is gone.
"""
import json
import os
import socket
import sys
import threading
import time


def redirect_output(args):
    for arg in args:
        if arg.startswith("1>>"):
            log = open(arg[3:].strip('"'), "a", buffering=1)
            sys.stdout = log
            if "2>>&1" in args:
                sys.stderr = log


def read_request(connection):
    data = b""
    while True:
        chunk = connection.recv(4096)
        if not chunk:
            return json.loads(data.decode("utf-8")) if data else None
        data += chunk
        try:
            return json.loads(data.decode("utf-8"))
        except ValueError:
            continue


def answer(request):
    if request.get("method") == "Convert":
        input_path = (request.get("payload") or {}).get("input") or ""
        if os.path.exists(input_path):
            return "Succeeded"
        return "Input file does not exist: %s" % input_path
    return "Unknown method: %s" % request.get("method")


def watch_parent(parent, path):
    while os.getppid() == parent:
        time.sleep(1)
    os.unlink(path)
    os._exit(0)


def main():
    redirect_output(sys.argv[1:])
    path = os.path.join(os.environ.get("TMPDIR", "/tmp"), "CoreFxPipe_" + sys.argv[1])
    if os.path.exists(path):
        os.unlink(path)
    server = socket.socket(socket.AF_UNIX, socket.SOCK_STREAM)
    server.bind(path)
    server.listen(5)
    threading.Thread(target=watch_parent, args=(os.getppid(), path), daemon=True).start()
    print("executor service stand-in listening on %s" % path, flush=True)
    while True:
        connection, _ = server.accept()
        with connection:
            try:
                request = read_request(connection)
            except ValueError as error:
                print("invalid request: %s" % error, flush=True)
                continue
            if request is None:
                continue
            print("%s %s" % (request.get("method"), json.dumps(request.get("payload"))), flush=True)
            if request.get("method") == "Terminate":
                break
            connection.sendall(answer(request).encode("utf-8"))
    server.close()
    os.unlink(path)


if __name__ == "__main__":
    main()
