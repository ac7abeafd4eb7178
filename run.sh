#!/usr/bin/env bash
# Builds and starts the game; without a display it runs under a virtual one.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build 002_ZombieApocalypse/ZombieApocalypse.csproj -nologo -v q
if [ -z "${DISPLAY:-}" ]; then
	export ALSOFT_DRIVERS=${ALSOFT_DRIVERS:-null}
	exec xvfb-run -a dotnet 002_ZombieApocalypse/bin/Debug/net10.0/ZombieApocalypse.dll "$@"
fi
exec dotnet 002_ZombieApocalypse/bin/Debug/net10.0/ZombieApocalypse.dll "$@"
