#!/usr/bin/env bash
# Builds every project of main.sln and runs all tests under Mono; ends with the line "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
dotnet build main.sln -nologo -v q -clp:ErrorsOnly || { echo "build failed"; exit 1; }
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
runner="${packages%/}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
out=tests/bin/Debug
case "$(uname -m)" in aarch64|arm64) rid=linux-arm64 ;; *) rid=linux-x64 ;; esac
export LD_LIBRARY_PATH="$PWD/$out/runtimes/$rid/native${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export MONO_IOMAP=all
log=$(mktemp)
mono "$runner" "$out/Tests.dll" -noappdomain 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
summary=$(grep -E 'Total: [0-9]+' "$log" | tail -n 1)
field() { grep -oE "$1: [0-9]+" <<<"$summary" | grep -oE '[0-9]+' || echo 0; }
total=$(field Total); errors=$(field Errors); failed=$(field Failed); skipped=$(field Skipped)
rm -f "$log"
if [ -z "$summary" ]; then echo "0 passed, 1 failed"; exit 1; fi
echo "$((total - failed - errors - skipped)) passed, $((failed + errors)) failed"
[ "$status" -eq 0 ] && [ "$((failed + errors))" -eq 0 ]
