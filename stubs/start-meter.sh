#!/usr/bin/env bash
# Stand-in helper, not part of UTMLink: starts the stand-in meter (UTMStub) behind a
# pseudo-terminal linked at a serial port name that Mono lists, and builds the
# LD_PRELOAD library (ptyioctl.so) that Mono's SerialPort needs to open a pty.
# Usage: stubs/start-meter.sh [measurements.csv] [model type] [link, /dev/ttyUSB0]
# The meter runs in the background until its socat is killed.
set -e
here=$(cd "$(dirname "$0")" && pwd)
data=$(realpath "${1:-$here/UTMStub/sample.csv}")
link=${3:-/dev/ttyUSB0}
stub=$here/UTMStub/bin/Debug/net48/UTMStub.exe
[ -f "$here/ptyioctl.so" ] || gcc -shared -fPIC -o "$here/ptyioctl.so" "$here/ptyioctl.c" -ldl
[ -f "$stub" ] || dotnet build "$here/UTMStub/UTMStub.csproj" >/dev/null
pkill -f "link=$link," 2>/dev/null || true
while [ -e "$link" ]; do sleep 0.1; done
setsid socat PTY,link="$link",raw,echo=0 EXEC:"mono $stub $data ${2:-210}" </dev/null >/dev/null 2>&1 &
while [ ! -e "$link" ]; do sleep 0.1; done
echo "meter on $link; run the program with LD_PRELOAD=$here/ptyioctl.so"
