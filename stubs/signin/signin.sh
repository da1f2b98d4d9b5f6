#!/usr/bin/env bash
# Starts or stops the sign-in stand-in (server.py): signin.sh start [token lifetime in seconds] | stop,
# or runs a command while it is up: signin.sh run COMMAND... (token lifetime from TOKEN_LIFETIME).
# Its self-signed certificate is made once with openssl and trusted by Mono (cert-sync --user).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
state=${SIGNIN_STATE:-${XDG_CACHE_HOME:-$HOME/.cache}/peldelix-signin}
port=${SIGNIN_PORT:-44300}
mkdir -p "$state"
case "${1:-}" in
  start)
    if [ ! -f "$state/cert.pem" ]; then
      openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=127.0.0.1 \
        -addext subjectAltName=IP:127.0.0.1 -keyout "$state/key.pem" -out "$state/cert.pem" 2>/dev/null
      cert-sync --user "$state/cert.pem" >/dev/null
    fi
    python3 "$here/server.py" --port "$port" --user "${SIGNIN_USER:-admin@contoso.com}" \
      --lifetime "${2:-3600}" --cert "$state/cert.pem" --key "$state/key.pem" > "$state/server.log" 2>&1 &
    echo $! > "$state/server.pid"
    for _ in $(seq 50); do
      (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && exit 0
      sleep 0.2
    done
    echo "sign-in stand-in did not start: $(cat "$state/server.log")" >&2; exit 1 ;;
  stop)
    [ -f "$state/server.pid" ] && kill "$(cat "$state/server.pid")" 2>/dev/null || true
    rm -f "$state/server.pid" ;;
  run)
    shift
    "$0" start "${TOKEN_LIFETIME:-3600}"
    status=0
    "$@" || status=$?
    "$0" stop
    exit $status ;;
  *) echo "usage: $0 start [lifetime] | stop | run COMMAND..." >&2; exit 2 ;;
esac
