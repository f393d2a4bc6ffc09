#!/usr/bin/env bash
# Prepares what the stand-ins need on this machine: azurite (npm, from stubs/package-lock.json) and the
# test certificate of the sign-in stand-in (openssl, in .run/cert, trusted through SSL_CERT_DIR).
# Source it from the repository root: it exports the settings that the start and the tests use.
set -e
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
[ -x "$ROOT/stubs/node_modules/.bin/azurite-blob" ] || (cd "$ROOT/stubs" && npm ci --no-audit --no-fund >/dev/null)
CERT="$ROOT/.run/cert"
if [ ! -f "$CERT/server.pem" ]; then
  mkdir -p "$CERT"
  openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=localhost" \
    -addext "subjectAltName=IP:127.0.0.1,DNS:localhost" \
    -keyout "$CERT/server.key" -out "$CERT/server.pem" 2>/dev/null
  openssl rehash "$CERT" 2>/dev/null || c_rehash "$CERT" >/dev/null
fi
export RALSALIO_SERVER_CERT="$CERT/server.pem" RALSALIO_SERVER_KEY="$CERT/server.key"
export SSL_CERT_DIR="/etc/ssl/certs:$CERT"
export RALSALIO_FCM_FOLDER="$ROOT/.run/fcm"
export PATH="$ROOT/stubs/browser:$PATH"
unset SUDO_USER

# Starts azurite's blob service on 127.0.0.1:10000 unless one answers there already.
start_azurite() {
  curl -s -o /dev/null "http://127.0.0.1:10000/" && return 0
  "$ROOT/stubs/node_modules/.bin/azurite-blob" --blobHost 127.0.0.1 --blobPort 10000 --disableTelemetry \
    --inMemoryPersistence >"$ROOT/.run/azurite.log" 2>&1 &
  AZURITE_PID=$!
  for _ in $(seq 1 50); do curl -s -o /dev/null "http://127.0.0.1:10000/" && return 0; sleep 0.2; done
  echo "azurite did not start" >&2; return 1
}
