#!/usr/bin/env python3
# Stand-in for the table's projector on the serial port COM1 (a device): a pseudo-terminal whose other end is linked as
# COM1 (Mono opens "COM1" in the working directory). It answers the Casio commands ("(PWR1)", queries "(PWR?)") and the
# Cosmo commands ("on", "off now", "get <setting>") that 017_TableService sends, and appends each command it gets to a
# record file. Usage: projector.py [link, default COM1] [record file, default projector.log]
import os
import pty
import re
import signal
import sys
import tty

link = sys.argv[1] if len(sys.argv) > 1 else "COM1"
record = sys.argv[2] if len(sys.argv) > 2 else "projector.log"
settings = {"PWR": 0}      # Casio settings by command code
power = "off"             # Cosmo power state


def stop(*_):
    if os.path.islink(link):
        os.remove(link)
    sys.exit(0)


def cosmo(command):
    global power
    if command == "on":
        power = "on"
    elif command == "off now":
        power = "off"
    elif command.startswith("get "):
        name = command[4:]
        values = {"powerstate": power, "resolution": "1024x768" if power == "on" else ""}
        return (name + "=" + values[name] + ">") if name in values else (name + "=invalid>")
    return ">"


def casio(code, value):
    if value == "?":
        return "(0-1,%d)" % settings.get(code, 0)
    settings[code] = int(value)
    return ""


master, slave = pty.openpty()
tty.setraw(slave)          # the slave stays open here too, so the port can be closed and reopened by the service
if os.path.lexists(link):
    os.remove(link)
os.symlink(os.ttyname(slave), link)
signal.signal(signal.SIGTERM, stop)
signal.signal(signal.SIGINT, stop)

pending = ""
while True:
    pending += os.read(master, 1024).decode("latin-1")
    while True:
        frame = re.match(r"\s*\(([A-Z]{3})(\?|\d+)\)", pending)
        if frame:
            command, answer = frame.group(0).strip(), casio(frame.group(1), frame.group(2))
            pending = pending[frame.end():]
        elif "\r" in pending and not pending.lstrip().startswith("("):
            command, pending = pending.split("\r", 1)
            command = command.strip()
            if not command:
                continue
            answer = cosmo(command)
        else:
            break
        with open(record, "a") as log:
            log.write(command + "\n")
        if answer:
            os.write(master, answer.encode("latin-1"))
