#!/bin/bash
# Lays a demo install and a gate folder, then starts the gate stand-in and the updater service
# under mono-service. Usage: stubs/agent/start.sh [DEMO_FOLDER] [GATE_PORT]
# Stop it with: kill $(cat DEMO_FOLDER/install/_brarezo/brarezo.lock) $(cat DEMO_FOLDER/gate.pid)
set -e
root=$(cd "$(dirname "$0")/../.." && pwd)
demo=${1:-/tmp/qua-demo}
port=${2:-18080}
install=$demo/install
gate=$demo/gate
export MONO_IOMAP=all
export SERVICE_STATE_DIR=$demo/services

dotnet build "$root/apps.sln" -v q -nologo > /dev/null
rm -rf "$demo"
mkdir -p "$install/_brarezo" "$install/_qua/qua/lib" "$install/_qua/java/bin" "$gate/agent/releasenote" "$gate/updater/releasenote" "$demo/module"

# The install: the service, its settings, the agent and its settings.
cp -r "$root/003_brarezo/src/bin/Debug/net48/." "$install/_brarezo/"
sed "s#http://127.0.0.1:8080/#http://127.0.0.1:$port/#; s#\"agentId\":\"\"#\"agentId\":\"demo-agent\"#; s#\"agentKey\":\"\"#\"agentKey\":\"demo-key\"#" \
  "$root/001_jsonrw/src/agent.json" > "$install/_qua/qua/agent.json"
echo 1.0.0 > "$install/_qua/qua/lib/Util.jar"
echo 1.0.0 > "$install/_qua/qua/lib/QuConnect.jar"
cp "$root/stubs/agent/javaw.exe" "$install/_qua/java/bin/javaw.exe"

# The agent service in the service-manager stand-in. Its start lays the "qua\" entry again, which
# Mono's child processes need as their working directory, since an update replaces _qua.
mkdir -p "$SERVICE_STATE_DIR/QUAService"
echo Stopped > "$SERVICE_STATE_DIR/QUAService/status"
cat > "$SERVICE_STATE_DIR/QUAService/start" <<HOOK
ln -sfn qua "$install/_qua/qua\\\\"
chmod +x "$install/_qua/java/bin/javaw.exe"
HOOK
sh "$SERVICE_STATE_DIR/QUAService/start"

# The gate folder: a newer agent module (_qua tree) and a newer updater module (_brarezotmp).
echo 1.1.0 > "$gate/agent/version"
echo "1.0.0 から 1.1.0 への更新です。" > "$gate/agent/releasenote/1.0.0.txt"
echo "1.1.0 の更新です。" > "$gate/agent/releasenote/1.1.0.txt"
mkdir -p "$demo/module/_qua/qua/lib" "$demo/module/_qua/java/bin" "$demo/module/_brarezotmp"
cp "$root/001_jsonrw/src/agent.json" "$demo/module/_qua/qua/agent.json"
echo 1.1.0 > "$demo/module/_qua/qua/lib/Util.jar"
echo 1.1.0 > "$demo/module/_qua/qua/lib/QuConnect.jar"
cp "$root/stubs/agent/javaw.exe" "$demo/module/_qua/java/bin/javaw.exe"
printf '#!/bin/sh\n# Stand-in for the updater support program.\necho brarezosupport\n' > "$demo/module/_brarezotmp/brarezosupport.exe"
(cd "$demo/module" && python3 -m zipfile -c "$gate/agent/module.zip" _qua && python3 -m zipfile -c "$gate/updater/module.zip" _brarezotmp)
echo 1.1.0.0 > "$gate/updater/version"
echo "アップデーター 1.1.0.0 の更新です。" > "$gate/updater/releasenote/1.0.0.0.txt"

mono "$root/stubs/gate/bin/Debug/net48/gate.exe" "$port" "$gate" > "$demo/gate.log" 2>&1 &
echo $! > "$demo/gate.pid"
mono-service -l:"$install/_brarezo/brarezo.lock" -d:"$install/_brarezo/" "$install/_brarezo/brarezo.exe"
echo "service started: install $install, gate 127.0.0.1:$port, services $SERVICE_STATE_DIR"
