#!/usr/bin/env bash
# Starts the stand-ins (stubs/start.sh) and runs the example for the SSO token given,
# e.g. example/run.sh token-asmith
set -e
here=$(cd "$(dirname "$0")" && pwd)
if [ $# -ne 1 ]; then
    echo "usage: example/run.sh <token>" >&2
    exit 2
fi
"$here/../stubs/start.sh" >/dev/null
dotnet build -nologo -v q "$here/Example.csproj" >/dev/null
mono "$here/bin/Debug/net48/Example.exe" "$1"
