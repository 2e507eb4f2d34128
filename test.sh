#!/usr/bin/env bash
# Builds GFC.sln and runs every test project under Mono, each with its own event log and registry store.
set -uo pipefail
cd "$(dirname "$0")"
dotnet build GFC.sln -nologo -v:q || exit 1
passed=0; failed=0; rc=0
for proj in tests/*/*.csproj; do
  log=$(mktemp)
  MONO_IOMAP=all MONO_EVENTLOG_TYPE=local:$(mktemp -d) MONO_REGISTRY_PATH=$(mktemp -d) \
    xvfb-run -a dotnet test "$proj" --no-build -nologo 2>&1 | tee "$log"
  [ "${PIPESTATUS[0]}" -eq 0 ] || rc=1
  p=$(grep -oE 'Passed: +[0-9]+' "$log" | grep -oE '[0-9]+' | paste -sd+ | bc); f=$(grep -oE 'Failed: +[0-9]+' "$log" | grep -oE '[0-9]+' | paste -sd+ | bc)
  passed=$((passed + ${p:-0})); failed=$((failed + ${f:-0}))
  rm -f "$log"
done
echo "$passed passed, $failed failed"
exit $rc
