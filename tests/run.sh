#!/usr/bin/env bash
# Builds the tests and what they reference, runs them under Mono in a virtual X display and prints
# the summary as "N passed, N failed". Run from the repository root: bash tests/run.sh
set -eu
cd "$(dirname "$0")/.."
dotnet build tests/Zallenia.Tests.csproj -nologo -v q
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
log=$(mktemp)
set +e
MONO_IOMAP=all xvfb-run -a mono "$runner" tests/bin/Debug/net48/Zallenia.Tests.dll -noappdomain -parallel none "$@" | tee "$log"
code=${PIPESTATUS[0]}
set -e
awk '/Total:/ { gsub(",", ""); for (i = 1; i <= NF; i++) { if ($i == "Total:") t = $(i + 1); if ($i == "Failed:") f = $(i + 1); if ($i == "Errors:") e = $(i + 1) } }
     END { printf "%d passed, %d failed\n", t - f - e, f + e }' "$log"
exit $code
