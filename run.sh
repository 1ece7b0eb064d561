#!/usr/bin/env bash
# Starts the app as a user would: the API stand-in on 127.0.0.1, the device's saved settings
# (RoutePrefix at that stand-in, a prime user of its data, or its subcontractor with --sub),
# then the host program. Enter ends it. The device's files stay in $GARRILIX_STORAGE (.device/).
set -euo pipefail
cd "$(dirname "$0")"
export GARRILIX_STORAGE="${GARRILIX_STORAGE:-$PWD/.device}"
port="${API_PORT:-5080}"
if [ "${1:-}" = "--sub" ]; then user=(201 3001 3 "Sam Sub Plowing"); else user=(101 1 1 "Pat Field"); fi
dotnet build GARRILIX.slnx -v q -nologo > /dev/null
mkdir -p "$GARRILIX_STORAGE"
dotnet stubs/Api/bin/Debug/net10.0/GARRILIX.Api.dll --urls "http://127.0.0.1:$port" --store "$GARRILIX_STORAGE/api-store.json" > "$GARRILIX_STORAGE/api.log" 2>&1 &
api=$!
trap 'kill $api' EXIT
until curl -s -o /dev/null "http://127.0.0.1:$port/api/CIS_Sys/Check/0"; do sleep 0.3; done
int() { echo "\"$1\": { \"Type\": \"System.Int32\", \"Value\": $2 },"; }
cat > "$GARRILIX_STORAGE/settings.json" <<JSON
{ "RoutePrefix": { "Type": "System.String", "Value": "http://127.0.0.1:$port/api/" },
  $(int UserID "${user[0]}") $(int UserXoID "${user[1]}") $(int UserXoTypeID "${user[2]}")
  "UserName": { "Type": "System.String", "Value": "${user[3]}" } }
JSON
dotnet stubs/Platform/bin/Debug/net10.0/GARRILIX.Platform.dll
