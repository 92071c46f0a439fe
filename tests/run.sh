#!/usr/bin/env bash
# The test command: builds the program, the Excel stand-in and the tests, then runs the tests under
# Xvfb (some of them open the window).
set -eu
cd "$(dirname "$0")/.."
xbuild /nologo /v:minimal tests/FDXABRecordImporter.Tests.csproj
cd bin/Debug
status=0
xvfb-run -a nunit-console -nologo -domain=None FDXABRecordImporter.Tests.dll || status=$?
sed -n 's/.*<test-results .* total="\([0-9]*\)" errors="\([0-9]*\)" failures="\([0-9]*\)".*/\1 \2 \3/p' TestResult.xml |
  while read -r total errors failures; do echo "$((total - errors - failures)) passed, $((errors + failures)) failed"; done
exit $status
