#!/usr/bin/env bash
# Builds everything and runs the tests: prepares the stand-ins, starts azurite, runs dotnet test.
set -e
cd "$(dirname "$0")/.."
source stubs/prepare.sh
start_azurite
trap '[ -n "$AZURITE_PID" ] && kill $AZURITE_PID 2>/dev/null' EXIT
dotnet test Ralsalio.slnx "$@"
