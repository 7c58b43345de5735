#!/usr/bin/env bash
# Builds the program, its stand-ins and the tests, then runs the tests under Mono on a virtual
# display with a registry of their own. Ends with the line "N passed, N failed".
set -e
top=$(cd "$(dirname "$0")/.." && pwd)
bash "$top/scripts/install.sh"
dotnet build "$top/tests/QBWebConnector.Tests/QBWebConnector.Tests.csproj" -nologo -v q
out="$top/tests/QBWebConnector.Tests/bin/Debug/net48"
packages=$(dotnet nuget locals global-packages -l | sed "s/^global-packages: //")
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
export HOME=$(mktemp -d) MONO_IOMAP=all
set +e
xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" "$out/QBWebConnector.Tests.dll" -noshadow -parallel none "$@" | tee "$HOME/result.txt"
set -e
total=$(grep -oE "Total: [0-9]+" "$HOME/result.txt" | awk '{s+=$2} END {print s+0}')
failed=$(grep -oE "(Errors|Failed): [0-9]+" "$HOME/result.txt" | awk '{s+=$2} END {print s+0}')
skipped=$(grep -oE "Skipped: [0-9]+" "$HOME/result.txt" | awk '{s+=$2} END {print s+0}')
[ "$total" -gt 0 ] || { total=1; failed=$((failed + 1)); }
echo "$((total - failed - skipped)) passed, $failed failed"
[ "$failed" -eq 0 ]
