#!/usr/bin/env python3
# Stand-in for the VLC player's remote-control interface (vlc --rc-host), written from its
# caller (CyvoLin's player link, Socket_LIB): a TCP server on 127.0.0.1 that keeps a queue
# of media, "plays" each for its length (ffprobe, else 10 s) and reports "status change" lines
# as VLC does. Commands: add, clear, goto, play, stop, pause, next, prev, repeat, get_title,
# get_time, stats, is_playing; others (key, volume, ...) are accepted and ignored.
import argparse
import os
import socket
import subprocess
import threading
import time


def media_length(path):
    try:
        out = subprocess.run(["ffprobe", "-v", "error", "-show_entries", "format=duration",
                              "-of", "default=nw=1:nk=1", path],
                             capture_output=True, text=True, timeout=10).stdout
        return max(float(out.strip()), 1.0)
    except Exception:
        return 10.0


class Player:
    def __init__(self, conn):
        self.conn = conn
        self.queue = []
        self.index = -1
        self.state = "stop"
        self.started = 0.0
        self.paused_at = 0.0
        self.repeat = True
        self.lock = threading.Lock()

    def send(self, text):
        # One line a send, so that each status line reaches the reader on its own.
        try:
            self.conn.sendall((text + "\r\n").encode())
        except OSError:
            pass
        time.sleep(0.05)

    def start(self, index):
        self.index = index
        self.state = "play"
        self.started = time.time()
        self.send("status change: ( new input: file://%s )" % self.queue[index][0])
        self.send("status change: ( play state: 3 )")

    def stop(self):
        self.state = "stop"
        self.send("status change: ( stop state: 0 )")

    def resume(self):
        self.started += time.time() - self.paused_at
        self.state = "play"
        self.send("status change: ( play state: 3 )")

    def elapsed(self):
        if self.state == "pause":
            return self.paused_at - self.started
        return time.time() - self.started if self.state == "play" else 0

    def tick(self):
        with self.lock:
            if self.state == "play" and self.elapsed() >= self.queue[self.index][1]:
                self.stop()
                if self.index + 1 < len(self.queue):
                    self.start(self.index + 1)
                elif self.repeat:
                    self.start(0)

    def command(self, line):
        words = line.split(" ", 1)
        cmd, arg = words[0], (words[1].strip() if len(words) > 1 else "")
        with self.lock:
            if cmd == "add" and arg:
                self.queue.append((arg, media_length(arg)))
                self.start(len(self.queue) - 1)
            elif cmd == "clear":
                self.queue = []
                if self.state != "stop":
                    self.stop()
            elif cmd == "goto" and self.queue:
                n = int(arg) if arg.isdigit() else 1
                self.start(min(max(n, 1), len(self.queue)) - 1)
            elif cmd == "play" and self.queue:
                if self.state == "pause":
                    self.resume()
                elif self.state == "stop":
                    self.start(max(self.index, 0))
            elif cmd == "stop" and self.state != "stop":
                self.stop()
            elif cmd == "pause":
                if self.state == "play":
                    self.state, self.paused_at = "pause", time.time()
                    self.send("status change: ( pause state: 4 )")
                elif self.state == "pause":
                    self.resume()
            elif cmd in ("next", "prev") and self.queue:
                step = 1 if cmd == "next" else -1
                self.start((self.index + step) % len(self.queue))
            elif cmd in ("repeat", "loop"):
                self.repeat = arg != "off"
            elif cmd == "is_playing":
                self.send("1" if self.state == "play" else "0")
            elif cmd == "get_title":
                self.send(os.path.basename(self.queue[self.index][0]) if self.index >= 0 and self.queue else "")
            elif cmd == "get_time":
                self.send(str(int(self.elapsed())))
            elif cmd == "stats":
                self.send("+----[ begin of statistical info ]")
                self.send("| displayed frames : %d" % int(self.elapsed() * 25))
                self.send("+----[ end of statistical info ]")


def serve(conn):
    player = Player(conn)
    conn.settimeout(0.2)
    buf = b""
    while True:
        player.tick()
        try:
            data = conn.recv(4096)
        except socket.timeout:
            continue
        except OSError:
            break
        if not data:
            break
        buf += data
        while b"\n" in buf:
            line, buf = buf.split(b"\n", 1)
            line = line.decode(errors="replace").strip()
            if line == "quit":
                os._exit(0)
            if line:
                player.command(line)
    conn.close()


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--rc-host", default="127.0.0.1:4212")
    host, port = parser.parse_args().rc_host.rsplit(":", 1)
    server = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind((host, int(port)))
    server.listen(5)
    while True:
        conn, _ = server.accept()
        threading.Thread(target=serve, args=(conn,), daemon=True).start()


if __name__ == "__main__":
    main()
