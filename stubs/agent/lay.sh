#!/bin/bash
# Lays the demo install's agent (DEMO/install/_qua, with updater.json in DEMO/install/_brarezo),
# the agent service in the service-manager stand-in (DEMO/services) and a gate folder (DEMO/gate)
# holding a newer agent module and a newer updater module. Used by start.sh and by the tests.
# Usage: stubs/agent/lay.sh DEMO_FOLDER GATE_PORT
set -e
root=$(cd "$(dirname "$0")/../.." && pwd)
demo=$1
port=$2
install=$demo/install
gate=$demo/gate
services=$demo/services
rm -rf "$install/_qua" "$install/_qua_backup"* "$install/_qua.zip" "$install/_brarezotmp"* "$gate" "$services" "$demo/module"
mkdir -p "$install/_brarezo" "$install/_qua/qua/lib" "$install/_qua/java/bin" "$gate/agent/releasenote" "$gate/updater/releasenote"

# The agent and its settings.
cp "$root/003_brarezo/src/updater.json" "$install/_brarezo/updater.json"
cp "$root/001_jsonrw/src/jsonrw.json" "$root/002_quasettingwiz/src/qua_setting_wiz.json" "$install/_qua/qua/"
sed "s#http://127.0.0.1:8080/#http://127.0.0.1:$port/#; s#\"agentId\":\"\"#\"agentId\":\"demo-agent\"#; s#\"agentKey\":\"\"#\"agentKey\":\"demo-key\"#" \
  "$root/001_jsonrw/src/agent.json" > "$install/_qua/qua/agent.json"
echo 1.0.0 > "$install/_qua/qua/lib/Util.jar"
echo 1.0.0 > "$install/_qua/qua/lib/QuConnect.jar"
cp "$root/stubs/agent/javaw.exe" "$install/_qua/java/bin/javaw.exe"

# The agent service. Its start lays the "qua\" entry again, which Mono's child processes need as
# their working directory, since an update replaces _qua.
mkdir -p "$services/QUAService"
echo Stopped > "$services/QUAService/status"
cat > "$services/QUAService/start" <<HOOK
ln -sfn qua "$install/_qua/qua\\\\"
chmod +x "$install/_qua/java/bin/javaw.exe"
HOOK
sh "$services/QUAService/start"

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
