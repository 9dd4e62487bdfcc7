#!/usr/bin/env bash
# Serial environment of the stand-in Picolink (stubs/PicolinkStandIn), the device this project lacks.
# Runs COMMAND in a private mount namespace with /dev/null over the machine's own /dev/ttyS*, with the
# TIOCMGET shim (stubs/tiocmget.c) preloaded so that Mono opens pseudo-terminals, and with the stand-in
# on the far end of a socat pseudo-terminal pair whose near end is /dev/ttyUSB0; all ends with COMMAND.
#   stubs/serial-env.sh COMMAND [ARGS...]              PICOLINK_FIRMWARE, PICOLINK_HARDWARE: versions (12, 21)
#   stubs/serial-env.sh --no-device COMMAND [ARGS...]  the same with no device: the tests plug in their own
# Needs root (unshare, mount), socat, gcc and mono; the stand-in is built by `dotnet build`.
set -e
here=$(cd "$(dirname "$0")" && pwd)
if [ -z "$PICOLINK_SERIAL_ENV" ]; then
	exec env PICOLINK_SERIAL_ENV=1 unshare -m --propagation private bash "$0" "$@"
fi
for p in /dev/ttyS*; do
	if [ -e "$p" ]; then mount --bind /dev/null "$p"; fi
done
mkdir -p "$here/obj"
gcc -shared -fPIC -o "$here/obj/tiocmget.so" "$here/tiocmget.c" -ldl
export LD_PRELOAD="$here/obj/tiocmget.so${LD_PRELOAD:+:$LD_PRELOAD}"
if [ "$1" = --no-device ]; then
	shift
	exec "$@"
fi
device=$(mktemp -u /tmp/picolink.XXXXXX)
socat pty,raw,echo=0,link=/dev/ttyUSB0 pty,raw,echo=0,link="$device" &
socat_pid=$!
trap 'kill $socat_pid $standin_pid 2>/dev/null || true' EXIT
while [ ! -e "$device" ]; do sleep 0.1; done
mono "$here/PicolinkStandIn/bin/Debug/net48/PicolinkStandIn.exe" "$device" "${PICOLINK_FIRMWARE:-12}" "${PICOLINK_HARDWARE:-21}" &
standin_pid=$!
"$@"
