#!/usr/bin/env python3
"""Stand-in for the CM-2000 programmer cable (a USB serial device) and the module behind it.

It opens a pseudo-terminal, links its device as --port (a /dev/ttyUSB* name, which Mono's
SerialPort.GetPortNames lists), and answers each line "CC[payload]\\r\\n" that CM2KComms sends
with one line ending "\\r\\n". The module is a 512-byte image kept in the file --image, created
blank (all 0xFF) when missing; --no-module runs the cable with no module plugged in.

  00        echo: the programmer's banner
  01        detect: "01" when a module is present
  02        read: "02" and the image as 1024 hex digits
  03<hex>   download: keeps the 512 bytes as the buffer
  04        write: writes the buffer into the image, reads it back and compares
  05        test: the module test, which erases the module (the image becomes blank)

A failure answers "ER" and the reason, which holds no command code.
"""
import argparse
import os
import pty
import signal
import sys
import tty

BANNER = "00 CM-2000 Programmer v1.5 (stand-in)"
SIZE = 512
BLANK = b"\xff" * SIZE


class Programmer:
    def __init__(self, image, module):
        self.image = image
        self.module = module
        self.buffer = None
        if module and not os.path.exists(image):
            self.store(BLANK)

    def load(self):
        with open(self.image, "rb") as f:
            return f.read()

    def store(self, data):
        with open(self.image, "wb") as f:
            f.write(data)

    def answer(self, line):
        code, payload = line[:2], line[2:]
        if code == "00":
            return BANNER
        if code not in ("01", "02", "03", "04", "05"):
            return "ER unknown command"
        if not self.module:
            return "ER no module"
        if code == "01":
            return code
        if code == "02":
            return code + self.load().hex().upper()
        if code == "03":
            try:
                data = bytes.fromhex(payload)
            except ValueError:
                return "ER payload is not hex"
            if len(data) != SIZE:
                return "ER payload is not %d bytes" % SIZE
            self.buffer = data
            return code
        if code == "04":
            if self.buffer is None:
                return "ER no buffer"
            self.store(self.buffer)
            if self.load() != self.buffer:
                return "ER verify failed"
            return code
        self.store(BLANK)
        return code


def main():
    parser = argparse.ArgumentParser(description="CM-2000 programmer cable stand-in")
    parser.add_argument("--port", default="/dev/ttyUSB-CM2K")
    parser.add_argument("--image", default="cm2k_module.bin")
    parser.add_argument("--no-module", action="store_true")
    args = parser.parse_args()

    signal.signal(signal.SIGTERM, lambda signum, frame: sys.exit(0))
    programmer = Programmer(os.path.abspath(args.image), not args.no_module)
    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.lexists(args.port):
        os.remove(args.port)
    os.symlink(os.ttyname(slave), args.port)
    print("cable on", args.port, flush=True)

    pending = b""
    try:
        while True:
            # The slave end stays open here, so a program closing the port does not end the
            # stand-in.
            pending += os.read(master, 4096)
            while b"\n" in pending:
                line, pending = pending.split(b"\n", 1)
                line = line.strip().decode("ascii", "replace")
                if line:
                    os.write(master, (programmer.answer(line) + "\r\n").encode("ascii"))
    except KeyboardInterrupt:
        pass
    finally:
        os.remove(args.port)


if __name__ == "__main__":
    sys.exit(main())
