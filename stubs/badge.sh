#!/usr/bin/env bash
# Starts a stand-in badge on a serial port name, through socat and a pseudo-terminal:
#   stubs/badge.sh PORT SERIAL FIRMWARE BATTERY BLUETOOTH [blank]
# e.g. stubs/badge.sh /dev/ttyACM0 A1234 2.10 3.9 1 (Bluetooth 0 or 1; "blank": its bootloader
# runs). It logs each command and change of state on standard error. With no arguments it only
# builds ptyfix.so, which the program needs preloaded (LD_PRELOAD) to open a pseudo-terminal.
set -e
here=$(cd "$(dirname "$0")" && pwd)
[ -f "$here/ptyfix.so" ] || cc -shared -fPIC -o "$here/ptyfix.so" "$here/ptyfix.c" -ldl
[ $# -gt 0 ] || exit 0
port=$1
shift
exec socat "PTY,link=$port,raw,echo=0,ignoreeof" EXEC:"mono $here/Badge/bin/Debug/net48/Badge.exe $*"
