#!/usr/bin/env bash
# Starts the app here: azurite, the stand-in servers, then the Android host (stubs/AndroidHost), which
# prints each page that comes on screen until its standard input closes.
set -e
cd "$(dirname "$0")/.."
source stubs/prepare.sh
start_azurite
dotnet build stubs/AndroidHost/AndroidHost.csproj -v q -nologo >/dev/null
dotnet build stubs/Server/Server.csproj -v q -nologo >/dev/null
dotnet stubs/Server/bin/Debug/net10.0/Server.dll >.run/server.log 2>&1 &
SERVER_PID=$!
trap 'kill $SERVER_PID ${AZURITE_PID:-} 2>/dev/null' EXIT
for _ in $(seq 1 100); do curl -s -o /dev/null "http://127.0.0.1:${RALSALIO_SERVER_HTTP_PORT:-5080}/" && break; sleep 0.2; done
dotnet stubs/AndroidHost/bin/Debug/net10.0/AndroidHost.dll
