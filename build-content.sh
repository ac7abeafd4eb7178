#!/usr/bin/env bash
# Writes the placeholder content and data files (stubs/ContentBuilder) into each folder given,
# when they are missing or older than the builder's sources.
set -euo pipefail
cd "$(dirname "$0")"
newest=$(find stubs/ContentBuilder 001_CoreLib/src -type f -not -path '*/bin/*' -not -path '*/obj/*' -printf '%T@\n' | sort -n | tail -1)
for out in "$@"; do
	stamp="$out/Content/.built"
	if [ -f "$stamp" ] && [ "$(stat -c %Y "$stamp")" -ge "${newest%.*}" ]; then
		continue
	fi
	dotnet run --project stubs/ContentBuilder -c Release -- "$out"
	touch "$stamp"
done
