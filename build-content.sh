#!/usr/bin/env bash
# Writes the placeholder content and data files (stubs/ContentBuilder) into each folder given,
# and the new-game world Terrain.map (stubs/WorldBuilder, through the game's own save code), when
# they are missing or older than their sources.
set -euo pipefail
cd "$(dirname "$0")"
newest() {
	find "$@" -type f -not -path '*/bin/*' -not -path '*/obj/*' -printf '%T@\n' | sort -n | tail -1 | cut -d. -f1
}
content_newest=$(newest stubs/ContentBuilder CoreLib/src)
world_newest=$(newest stubs/ContentBuilder stubs/WorldBuilder CoreLib/src ZombieApocalypse/src)
for out in "$@"; do
	stamp="$out/Content/.built"
	if [ ! -f "$stamp" ] || [ "$(stat -c %Y "$stamp")" -lt "$content_newest" ]; then
		dotnet run --project stubs/ContentBuilder -c Release -- "$out"
		touch "$stamp"
	fi
	if [ ! -f "$out/Terrain.map" ] || [ "$(stat -c %Y "$out/Terrain.map")" -lt "$world_newest" ]; then
		dotnet build stubs/WorldBuilder/WorldBuilder.csproj -nologo -v q
		if [ -z "${DISPLAY:-}" ]; then
			ALSOFT_DRIVERS=${ALSOFT_DRIVERS:-null} xvfb-run -a dotnet stubs/WorldBuilder/bin/Debug/net10.0/WorldBuilder.dll "$out"
		else
			dotnet stubs/WorldBuilder/bin/Debug/net10.0/WorldBuilder.dll "$out"
		fi
	fi
done
