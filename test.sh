#!/usr/bin/env bash
# Builds everything (Release) and runs the xunit tests under mono; ends with "N passed, N failed".
set -u
cd "$(dirname "$0")"
dotnet build Essential.sln -c Release -nologo -v q || { echo "build failed"; exit 1; }
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
export MONO_IOMAP=all
export PATH="$PWD/stubs/bin:$PATH"
out=$(mktemp)
for attempt in 1 2 3; do
  xvfb-run -a -s '-screen 0 1280x800x24' mono "$runner" tests/Essential.Tests/bin/Release/net48/Essential.Tests.dll -noshadow -parallel none "$@" 2>&1 | tee "$out"
  status=${PIPESTATUS[0]}
  # a display that Xvfb did not open in time fails every window test: run them again
  grep -q "Could not open display" "$out" || break
  echo "The X display could not be opened; running the tests again."
done
total=$(grep -oE 'Total: [0-9]+' "$out" | tail -1 | grep -oE '[0-9]+')
failed=$(grep -oE 'Failed: [0-9]+' "$out" | tail -1 | grep -oE '[0-9]+')
errors=$(grep -oE 'Errors: [0-9]+' "$out" | tail -1 | grep -oE '[0-9]+')
rm -f "$out"
if [ -z "$total" ]; then echo "0 passed, 1 failed"; exit 1; fi
failed=$(( ${failed:-0} + ${errors:-0} ))
echo "$(( total - failed )) passed, $failed failed"
[ "$status" -eq 0 ] && [ "$failed" -eq 0 ]
