#!/usr/bin/env bash
# Starts the program here against the stand-ins in stubs/ (see README): builds it, starts the tag
# reader stand-in on a copy of the sample memory, then starts the program with the preload library
# that lets Mono open the stand-in's port. The stand-in stops when the program exits.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
xbuild /nologo /v:quiet "$here/FDXABRecordImporter.csproj"
memory=$(mktemp)
cp "$here/stubs/sample-memory.txt" "$memory"
"$here/bin/Debug/reader" -d 001583003D2A -d 88C25532F1B0 "$memory" > "$memory.port" &
reader=$!
trap 'kill $reader; wait $reader; rm -f "$memory" "$memory.port"' EXIT
while [ ! -s "$memory.port" ]; do sleep 0.1; done
echo "Tag reader stand-in on $(cat "$memory.port"): pick it in the port list, then Open."
display=()
[ -n "${DISPLAY:-}" ] || display=(xvfb-run -a)
"${display[@]}" env LD_PRELOAD="$here/bin/Debug/ptyioctl.so" mono "$here/bin/Debug/FDXABRecordImporter.exe"
