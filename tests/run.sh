#!/usr/bin/env bash
# Builds the whole suite, then runs every test assembly under Mono with xunit's console runner.
# Prints one closing line "N passed, N failed" and exits non-zero on a build error or a failed test.
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build Suite.slnx -nologo -v q -clp:ErrorsOnly || exit 1
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
export MONO_IOMAP=all
# WinForms code (the task dialog, the tools' message pump) needs a display: the tests get a virtual one where there is one.
run=(mono); command -v xvfb-run >/dev/null && run=(xvfb-run -a mono)
passed=0 failed=0 status=0
for dll in tests/*/bin/Debug/*.Tests.dll; do
  xml="$(mktemp)"
  # Each test assembly starts from an empty registry of its own (Mono keeps it in a folder).
  export MONO_REGISTRY_PATH="$(mktemp -d)"
  # Mono now and then hangs while it unloads a test domain whose timer thread it aborts, after every
  # test has run: such a run (killed at the timeout, no result file) is tried once more.
  for attempt in 1 2; do
    timeout 300 "${run[@]}" "$runner" "$dll" -noshadow -xml "$xml"; rc=$?
    [ $rc -eq 124 ] && [ ! -s "$xml" ] && [ $attempt -eq 1 ] && echo "$dll: hung, run again" && continue
    break
  done
  [ $rc -eq 0 ] || status=1
  p=$(grep -o '<assembly [^>]* passed="[0-9]*"' "$xml" | sed 's/.*passed="\([0-9]*\)"/\1/')
  f=$(grep -o '<assembly [^>]* failed="[0-9]*"' "$xml" | sed 's/.*failed="\([0-9]*\)"/\1/')
  passed=$((passed + ${p:-0})) failed=$((failed + ${f:-1}))
done
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ] && exit $status || exit 1
