#!/usr/bin/env bash
# Stand-in for a serial line: two linked pseudo-terminals (socat), and the preload library
# modemlines.c that lets Mono's SerialPort open them.
# Usage: serial-line.sh LINK_A LINK_B [COMMAND...]
# Builds the library, starts the pair (what is written at LINK_A is read at LINK_B and back), then
# runs COMMAND with the library preloaded and WITS_SERIAL_A/WITS_SERIAL_B set to the two links, and
# stops the pair when it ends. Without COMMAND it keeps the pair up until interrupted.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
[ $# -ge 2 ] || { echo "usage: $0 LINK_A LINK_B [COMMAND...]" >&2; exit 2; }
a=$1 b=$2; shift 2
lib="$here/bin/modemlines.so"
mkdir -p "$here/bin"
gcc -shared -fPIC -O2 -o "$lib" "$here/modemlines.c" -ldl
socat pty,raw,echo=0,link="$a" pty,raw,echo=0,link="$b" &
pair=$!
trap 'kill $pair 2>/dev/null' EXIT
for _ in $(seq 100); do [ -e "$a" ] && [ -e "$b" ] && break; sleep 0.1; done
[ -e "$a" ] && [ -e "$b" ] || { echo "socat did not link $a and $b" >&2; exit 1; }
export WITS_SERIAL_A="$a" WITS_SERIAL_B="$b"
if [ $# -eq 0 ]; then
  echo "Serial line up: $a <-> $b. Preload for programs that open it: LD_PRELOAD=$lib"
  wait $pair
else
  LD_PRELOAD="$lib" "$@"
fi
