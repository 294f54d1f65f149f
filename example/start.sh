#!/usr/bin/env bash
# The start: runs the server stand-in on this machine, points http_proxy at it, runs the example on standard input,
# and stops the server when the example ends.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build example/Example.csproj -nologo -v q >&2
dotnet build stubs/Server/Server.csproj -nologo -v q >&2
port=${PORT:-18765}
data=${SCORES_FILE:-$(mktemp)}
dotnet stubs/Server/bin/Debug/net10.0/Server.dll "$port" "$data" </dev/null >/dev/null 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
http_proxy=http://127.0.0.1:$port dotnet example/bin/Debug/net10.0/Example.dll
