#!/usr/bin/env bash
# Starts the app on the device program: builds both, starts the server stand-in on 127.0.0.1,
# runs the device program against it (commands from standard input), stops the server at the end.
set -euo pipefail
cd "$(dirname "$0")/../.."
port=${EXPO_PORT:-5080}
dotnet build stubs/expo-server -v q -nologo >&2
dotnet build stubs/android-host -v q -nologo >&2
dotnet stubs/expo-server/bin/Debug/net10.0/expo-server.dll --urls "http://127.0.0.1:$port" "$@" >/dev/null 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until curl -s "http://127.0.0.1:$port/api/Authorisation/Test/" >/dev/null; do sleep 0.2; done
EXPO_API_URL="http://127.0.0.1:$port/api/" dotnet stubs/android-host/bin/Debug/net10.0/android-host.dll
