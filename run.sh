#!/usr/bin/env bash
# Builds the game, writes the placeholder content next to it, and starts it; without a display
# it runs under a virtual one.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build ZombieApocalypse/ZombieApocalypse.csproj -nologo -v q
out=ZombieApocalypse/bin/Debug/net10.0
./build-content.sh "$out"
if [ -z "${DISPLAY:-}" ]; then
	export ALSOFT_DRIVERS=${ALSOFT_DRIVERS:-null}
	exec xvfb-run -a dotnet "$out/ZombieApocalypse.dll" "$@"
fi
exec dotnet "$out/ZombieApocalypse.dll" "$@"
