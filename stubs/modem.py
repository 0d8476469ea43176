#!/usr/bin/env python3
# Stand-in for the GSM modem: links a pseudo-terminal at the port (/dev/ttyUSB0 unless --port PATH
# comes first), runs the command with tiocm.so preloaded, answers AT commands in text mode on the
# line and prints each SMS it took. Usage: modem.py [--port PATH] COMMAND...
import json, os, subprocess, sys, termios, threading, tty

here = os.path.dirname(os.path.abspath(__file__))
command, port = sys.argv[1:], '/dev/ttyUSB0'
if command[:1] == ['--port']:
    port, command = command[1], command[2:]
speeds = {getattr(termios, name): int(name[1:]) for name in dir(termios) if name[0] == 'B' and name[1:].isdigit()}
master, slave = os.openpty()
tty.setraw(slave)


def answer(reply):
    os.write(master, b'\r\n' + reply + b'\r\n')


def modem():
    pending, number, reference, skip_lf = b'', None, 0, False
    while True:
        pending += os.read(master, 1024)
        while pending:
            if skip_lf:
                skip_lf, pending = False, pending[pending[:1] == b'\n':]
            elif number is not None:
                if b'\x1a' not in pending:
                    break
                text, pending = pending.split(b'\x1a', 1)
                speed = speeds.get(termios.tcgetattr(slave)[5])
                print(f'modem on {port} at {speed} baud: SMS to {json.dumps(number)}: {json.dumps(text.decode())}', flush=True)
                reference, number = reference + 1, None
                answer(b'+CMGS: %d\r\n\r\nOK' % reference)
            elif b'\r' in pending:
                line, pending = pending.split(b'\r', 1)
                skip_lf = True
                if line in (b'AT', b'AT+CMGF=1'):
                    answer(b'OK')
                elif line.startswith(b'AT+CMGS="') and line.endswith(b'"'):
                    number = line[9:-1].decode()
                    os.write(master, b'\r\n> ')
                else:
                    answer(b'ERROR')
            else:
                break


subprocess.run(['gcc', '-shared', '-fPIC', '-o', '/tmp/tiocm.so', os.path.join(here, 'tiocm.c'), '-ldl'], check=True)
os.symlink(os.ttyname(slave), port)
try:
    threading.Thread(target=modem, daemon=True).start()
    result = subprocess.run(command, env=dict(os.environ, LD_PRELOAD='/tmp/tiocm.so'))
finally:
    os.remove(port)
sys.exit(result.returncode)
