#!/usr/bin/env bash
# Builds CoreLib, the stand-ins and the game, writes the placeholder content next to the tests,
# and runs the tests under a virtual display.
set -euo pipefail
cd "$(dirname "$0")"
export ALSOFT_DRIVERS=null
dotnet build tests/Tests.csproj -nologo -v q
./build-content.sh tests/bin/Debug/net10.0
xvfb-run -a dotnet test tests/Tests.csproj -nologo --no-build
