#!/usr/bin/env bash
# Ends the stand-ins that start.sh started, each by its pid.
here=$(cd "$(dirname "$0")" && pwd)
for pidfile in "$here/directory/run/slapd.pid" "$here/Services/run/pid"; do
    if [ -f "$pidfile" ]; then
        pid=$(cat "$pidfile")
        kill "$pid" 2>/dev/null && while kill -0 "$pid" 2>/dev/null; do sleep 0.2; done
        rm -f "$pidfile"
    fi
done
"$here/database/stop.sh"
