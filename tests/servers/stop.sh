#!/usr/bin/env bash
# Stops the servers that start.sh started.
state=${LORRONEX_SERVERS:-/tmp/lorronex-servers}
sudo=""; [ "$(id -u)" -eq 0 ] || sudo="sudo"
for name in ftp ftps; do
  [ -f "$state/$name.pid" ] && kill "$(cat "$state/$name.pid")" 2>/dev/null
  rm -f "$state/$name.pid"
done
[ -f "$state/sshd.pid" ] && $sudo kill "$(cat "$state/sshd.pid")" 2>/dev/null
true
