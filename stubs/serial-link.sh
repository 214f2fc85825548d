#!/usr/bin/env bash
# Stand-in for a link on a serial port: starts the link stand-in (stubs/Link, built by the
# solution's build) behind a pseudo-terminal that socat links as /dev/ttyUSB<n>, then runs the
# given command in a mount namespace whose /sys/class/tty lists just that port, so that
# System.IO.Ports finds it as serial port 0. What it started stops when the command ends.
# Usage (as root, after the build): stubs/serial-link.sh <command> [arguments...]
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)

n=0
while [ -e "/dev/ttyUSB$n" ]; do n=$((n + 1)); done
port="/dev/ttyUSB$n"

socat "PTY,link=$port,raw,echo=0" "EXEC:dotnet $here/Link/bin/Debug/net10.0/Link.dll" &
socat_pid=$!
trap 'kill "$socat_pid" 2>/dev/null || true; wait "$socat_pid" 2>/dev/null || true' EXIT
for _ in $(seq 100); do [ -e "$port" ] && break; sleep 0.1; done
[ -e "$port" ] || { echo "serial-link: $port did not appear" >&2; exit 1; }

unshare --mount -- bash -c 'mount -t tmpfs tty /sys/class/tty && mkdir -p "/sys/class/tty/$1/device/tty" && shift && exec "$@"' \
    serial-link "ttyUSB$n" "$@"
