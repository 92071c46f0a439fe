#!/usr/bin/env bash
# The test command: builds the program, the stand-ins and the tests, starts the tag reader
# stand-in on a memory file of the tests', then runs the tests under Xvfb (some open the window)
# with the preload library that lets Mono open the stand-in's port.
set -eu
cd "$(dirname "$0")/.."
xbuild /nologo /v:minimal tests/FDXABRecordImporter.Tests.csproj
cd bin/Debug
export READER_MEMORY=$PWD/reader-memory.txt
: > "$READER_MEMORY"
rm -f reader-port.txt
./reader -d 001583003D2A -d 88C25532F1B0 "$READER_MEMORY" > reader-port.txt &
reader=$!
trap 'kill $reader; wait $reader' EXIT
while [ ! -s reader-port.txt ]; do sleep 0.1; done
export READER_PORT=$(cat reader-port.txt)
status=0
xvfb-run -a env LD_PRELOAD="$PWD/ptyioctl.so" nunit-console -nologo -domain=None FDXABRecordImporter.Tests.dll || status=$?
sed -n 's/.*<test-results .* total="\([0-9]*\)" errors="\([0-9]*\)" failures="\([0-9]*\)".*/\1 \2 \3/p' TestResult.xml |
  while read -r total errors failures; do echo "$((total - errors - failures)) passed, $((errors + failures)) failed"; done
exit $status
