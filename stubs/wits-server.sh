#!/usr/bin/env bash
# Stand-in for a WITS server: listens on 127.0.0.1 at PORT, sends each client the records of
# wits-data.txt beside it, one every two seconds and again from the start, and prints what the
# client sends (its polling packets).
# Usage: wits-server.sh PORT
set -eu
here=$(cd "$(dirname "$0")" && pwd)
if [ "${1:-}" = --serve ]; then
  cat <&0 >&2 &
  while :; do
    while IFS= read -r line; do
      printf '%s\r\n' "$line"
      [ "$line" = "!!" ] && sleep 2
    done < "$here/wits-data.txt"
  done
fi
port=${1:?usage: wits-server.sh PORT}
echo "WITS server stand-in on 127.0.0.1:$port" >&2
exec socat TCP-LISTEN:"$port",bind=127.0.0.1,reuseaddr,fork SYSTEM:"bash '$here/wits-server.sh' --serve"
