#!/usr/bin/env python3
# Stand-in for the engine board on a device's RS485 bus, written from its caller (CyvoLin's
# RS485_2 with RS232 and Crc16): it reads the frames the device sends (start byte 0x55, command
# and data length as little-endian words, the data, then the CRC-16 of command, length and data,
# polynomial 0xA001, initial value 0) and answers each one whose CRC is right with its status
# (command Status485 0x0031: RS485 interface enabled 0, engine speed step), framed the same way
# without the start byte, as the device reads it. A frame with a wrong CRC is not answered. Set
# Speed (0x000A) sets the speed step. It talks on stdin/stdout, at the other end of the device's
# pseudo-terminal:
#   socat pty,link=ttyRS485,raw,echo=0,wait-slave,pty-interval=0.01 EXEC:'python3 rs485_peer.py'
# Each frame in and out is logged to stderr as hex. --bad-crc N sends the first N answers with a
# broken CRC, as noise on the line would.
import argparse
import os
import struct
import sys

STATUS_485 = 0x0031
SET_SPEED = 0x000A


def crc16(data):
    crc = 0
    for byte in data:
        crc ^= byte
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return crc


def log(text):
    print(text, file=sys.stderr, flush=True)


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--bad-crc", type=int, default=0)
    args = parser.parse_args()
    bad_answers = args.bad_crc
    speed = 0x80
    buffer = b""
    while True:
        chunk = os.read(0, 4096)
        if not chunk:
            return
        buffer += chunk
        while True:
            start = buffer.find(b"\x55")
            if start < 0:
                buffer = b""
                break
            buffer = buffer[start:]
            if len(buffer) < 5:
                break
            command, length = struct.unpack_from("<HH", buffer, 1)
            if length > 1024:
                buffer = buffer[1:]
                continue
            if len(buffer) < 7 + length:
                break
            frame, buffer = buffer[1:7 + length], buffer[7 + length:]
            if struct.unpack_from("<H", frame, 4 + length)[0] != crc16(frame[:4 + length]):
                log("in %s bad CRC, not answered" % frame.hex())
                continue
            log("in %s" % frame.hex())
            command &= 0x3FFF
            if command == SET_SPEED and length > 0:
                speed = frame[4]
            answer = struct.pack("<HHBB", STATUS_485, 2, 0, speed)
            crc = crc16(answer)
            if bad_answers > 0:
                bad_answers -= 1
                crc ^= 0xFFFF
            answer += struct.pack("<H", crc)
            log("out %s" % answer.hex())
            os.write(1, answer)


if __name__ == "__main__":
    main()
