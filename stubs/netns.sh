#!/usr/bin/env bash
# Runs the recovery tool and its tests next to the device stand-in (stubs/devices.py), in two
# network namespaces of their own joined by a veth pair, never in the machine's own namespace:
# product discovery broadcasts on every up interface.
#   bash stubs/netns.sh test    build and publish, bring the namespaces up, run the tests inside, take them down
#   bash stubs/netns.sh start   publish, bring the namespaces up, start the program inside
#   bash stubs/netns.sh up | down
set -euo pipefail
cd "$(dirname "$0")/.."
APP_NS=rt-app
DEV_NS=rt-dev
STORE="${TMPDIR:-/tmp}/rt-devices"

down() {
  for ns in "$APP_NS" "$DEV_NS"; do
    if ip netns list | grep -qw "$ns"; then
      ip netns pids "$ns" | xargs -r kill 2>/dev/null || true
      sleep 0.5
      ip netns pids "$ns" | xargs -r kill -9 2>/dev/null || true
      ip netns del "$ns"
    fi
  done
}

up() {
  down
  ip netns add "$APP_NS"
  ip netns add "$DEV_NS"
  ip link add rt-app0 netns "$APP_NS" type veth peer name rt-dev0 netns "$DEV_NS"
  ip -n "$APP_NS" addr add 10.77.0.1/24 dev rt-app0
  ip -n "$DEV_NS" addr add 10.77.0.254/24 dev rt-dev0
  for ns in "$APP_NS" "$DEV_NS"; do
    ip -n "$ns" link set lo up
  done
  ip -n "$APP_NS" link set rt-app0 up
  ip -n "$DEV_NS" link set rt-dev0 up
  rm -rf "$STORE" && mkdir -p "$STORE"
  ip netns exec "$DEV_NS" python3 stubs/devices.py --iface rt-dev0 --store "$STORE" > "$STORE/devices.log" 2>&1 &
  for _ in $(seq 50); do
    grep -q "devices ready" "$STORE/devices.log" && return 0
    sleep 0.2
  done
  cat "$STORE/devices.log"
  return 1
}

case "${1:-}" in
  up) up ;;
  down) down ;;
  test)
    dotnet build tests/Allanor.RecoveryTool.Tests
    dotnet publish src -c Release -o publish
    up
    status=0
    ip netns exec "$APP_NS" env RT_DEVICE_STORE="$STORE" RT_PUBLISH="$PWD/publish" dotnet test tests/Allanor.RecoveryTool.Tests --no-build --blame-hang-timeout 5m --blame-hang-dump-type none || status=$?
    down
    exit $status
    ;;
  start)
    dotnet publish src -c Release -o publish
    up
    trap down EXIT
    trap 'exit 1' INT TERM
    ip netns exec "$APP_NS" ./publish/Allanor.RecoveryTool > "$STORE/app.log" 2>&1 &
    until grep -q "Now listening on" "$STORE/app.log"; do sleep 0.5; done
    echo "The recovery tool listens on $(grep -o 'http://[^ ]*' "$STORE/app.log" | head -1) inside the network namespace $APP_NS."
    echo "Open it with a browser started in that namespace, e.g.: ip netns exec $APP_NS chromium --no-sandbox URL"
    echo "Press Ctrl+C to stop the program and take the namespaces down."
    wait
    ;;
  *) echo "usage: bash stubs/netns.sh test|start|up|down" >&2; exit 2 ;;
esac
