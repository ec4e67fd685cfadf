#!/usr/bin/env python3
# Stand-in for the device's IR receiver service, written from its caller (Box IrControlClient):
# a TCP server reading newline-terminated JSON commands. For {"command":"add_remote","timeout":N}
# it waits up to N seconds for a remote to pair, that is for a line (the remote's name) appended
# to the --remotes file while it waits, then sends one JSON line back: {"result":"paired",
# "remote":NAME} or {"result":"timeout"}. Other commands are logged and ignored.
import argparse
import json
import os
import socket
import threading
import time


def file_size(path):
    try:
        return os.path.getsize(path)
    except OSError:
        return 0


def wait_for_remote(path, timeout):
    start = file_size(path)
    deadline = time.monotonic() + timeout
    while time.monotonic() < deadline:
        if file_size(path) > start:
            with open(path, "rb") as f:
                f.seek(start)
                names = f.read().decode("utf-8", "replace").split()
            if names:
                return names[0]
        time.sleep(0.1)
    return None


def serve(conn, remotes):
    with conn, conn.makefile("r", encoding="utf-8") as lines:
        for line in lines:
            print("received", line.strip(), flush=True)
            try:
                command = json.loads(line)
            except ValueError:
                continue
            if command.get("command") != "add_remote":
                continue
            remote = wait_for_remote(remotes, int(command.get("timeout", 0)))
            reply = {"result": "paired", "remote": remote} if remote else {"result": "timeout"}
            print("sent", json.dumps(reply), flush=True)
            conn.sendall((json.dumps(reply) + "\n").encode("utf-8"))


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--address", default="127.0.0.1")
    parser.add_argument("--port", type=int, default=8087)
    parser.add_argument("--remotes", required=True)
    args = parser.parse_args()
    server = socket.socket()
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind((args.address, args.port))
    server.listen()
    while True:
        conn, _ = server.accept()
        threading.Thread(target=serve, args=(conn, args.remotes), daemon=True).start()


if __name__ == "__main__":
    main()
