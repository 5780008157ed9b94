#!/usr/bin/env bash
# Builds the service and its tests, starts the service with start.sh, runs the tests against it, and stops it.
set -eu
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$root/tests/Service.Tests/Service.Tests.csproj" -nologo -v q
bash "$root/start.sh" &
server=$!
trap 'kill $server; wait $server' EXIT
for i in $(seq 120); do
    curl -sf -o /dev/null http://127.0.0.1:8080/FileTranfer && curl -s -o /dev/null http://127.0.0.1:10000/ && break
    sleep 1
done
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    "$root/tests/Service.Tests/bin/Debug/net48/Service.Tests.dll"
