#!/bin/bash
# Builds everything, lays a demo install and a gate folder (lay.sh), then starts the gate stand-in
# and the updater service under mono-service.
# Usage: stubs/agent/start.sh [DEMO_FOLDER] [GATE_PORT]   (defaults: /tmp/qua-demo 18080)
# Stop: kill $(cat DEMO_FOLDER/install/_brarezo/brarezo.lock) $(cat DEMO_FOLDER/gate.pid)
set -e
root=$(cd "$(dirname "$0")/../.." && pwd)
demo=${1:-/tmp/qua-demo}
port=${2:-18080}
install=$demo/install
export MONO_IOMAP=all
export SERVICE_STATE_DIR=$demo/services

dotnet build "$root/apps.sln" -v q -nologo > /dev/null
rm -rf "$install/_brarezo"
mkdir -p "$install/_brarezo"
cp -r "$root/003_brarezo/src/bin/Debug/net48/." "$install/_brarezo/"
bash "$root/stubs/agent/lay.sh" "$demo" "$port"

mono "$root/stubs/gate/bin/Debug/net48/gate.exe" "$port" "$demo/gate" > "$demo/gate.log" 2>&1 &
echo $! > "$demo/gate.pid"
mono-service -l:"$install/_brarezo/brarezo.lock" -d:"$install/_brarezo/" "$install/_brarezo/brarezo.exe"
echo "started: install $install, gate 127.0.0.1:$port (log $demo/gate.log), services $SERVICE_STATE_DIR"
