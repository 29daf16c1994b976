#!/usr/bin/env bash
# Ends the MariaDB that start.sh started, by its pid.
run="$(cd "$(dirname "$0")" && pwd)/run"
if [ -f "$run/pid" ]; then
    pid=$(cat "$run/pid")
    kill "$pid" 2>/dev/null && while kill -0 "$pid" 2>/dev/null; do sleep 0.2; done
    rm -f "$run/pid"
fi
exit 0
