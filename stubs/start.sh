#!/usr/bin/env bash
# Starts each stand-in that is not running, and waits until it answers:
#   the database       MariaDB on 127.0.0.1:13306 (database/start.sh)
#   the directory      OpenLDAP slapd on 127.0.0.1:13389 (directory/)
#   the web services   token service and approval applications on 127.0.0.1:18080 (Services/)
# stop.sh ends them by pid; a new start begins from the seed and data files again.
set -e
here=$(cd "$(dirname "$0")" && pwd)
running() { [ -f "$1" ] && kill -0 "$(cat "$1")" 2>/dev/null; }
answers() { (echo >"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
await() {
    for i in $(seq 60); do
        answers "$2" && echo "$1: 127.0.0.1:$2" && return 0
        sleep 1
    done
    echo "$1 did not answer on port $2" >&2
    return 1
}

"$here/database/start.sh"

cd "$here/directory"
if ! running run/slapd.pid; then
    rm -rf run
    mkdir -p run/data
    slapadd -q -f slapd.conf -l users.ldif
    slapd -f slapd.conf -h ldap://127.0.0.1:13389/
fi
await directory 13389

cd "$here/Services"
if ! running run/pid; then
    dotnet build -nologo -v q Services.csproj >/dev/null
    mkdir -p run
    mono bin/Debug/net48/Services.exe 18080 data.json >run/services.log 2>&1 &
    echo $! >run/pid
fi
await services 18080
