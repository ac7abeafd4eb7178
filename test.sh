#!/usr/bin/env bash
# Builds CoreLib, the stand-ins and the game, and runs the tests under a virtual display.
set -euo pipefail
cd "$(dirname "$0")"
export ALSOFT_DRIVERS=null
xvfb-run -a dotnet test tests/Tests.csproj -nologo
