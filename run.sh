#!/usr/bin/env bash
# Starts the app as a user would: the API stand-in on 127.0.0.1, the device's saved settings
# (RoutePrefix at that stand-in, a prime user of its data, or its subcontractor with --sub),
# then the host program. Enter ends it. The device's files stay in $GARRILIX_STORAGE (.device/).
set -euo pipefail
cd "$(dirname "$0")"
export GARRILIX_STORAGE="${GARRILIX_STORAGE:-$PWD/.device}"
port="${API_PORT:-5080}"
if [ "${1:-}" = "--sub" ]; then user='201, "UserXoID": { "Type": "System.Int32", "Value": 3001 }, "UserXoTypeID": { "Type": "System.Int32", "Value": 3 }, "UserName": { "Type": "System.String", "Value": "Sam Sub Plowing" }'
else user='101, "UserXoID": { "Type": "System.Int32", "Value": 1 }, "UserXoTypeID": { "Type": "System.Int32", "Value": 1 }, "UserName": { "Type": "System.String", "Value": "Pat Field" }'; fi
dotnet build GARRILIX.slnx -v q -nologo > /dev/null
mkdir -p "$GARRILIX_STORAGE"
dotnet stubs/Api/bin/Debug/net10.0/GARRILIX.Api.dll --urls "http://127.0.0.1:$port" --store "$GARRILIX_STORAGE/api-store.json" > "$GARRILIX_STORAGE/api.log" 2>&1 &
api=$!
trap 'kill $api' EXIT
until curl -s -o /dev/null "http://127.0.0.1:$port/api/CIS_Sys/Check/0"; do sleep 0.3; done
cat > "$GARRILIX_STORAGE/settings.json" <<JSON
{ "RoutePrefix": { "Type": "System.String", "Value": "http://127.0.0.1:$port/api/" }, "UserID": { "Type": "System.Int32", "Value": $user } }
JSON
dotnet stubs/Platform/bin/Debug/net10.0/GARRILIX.Platform.dll
