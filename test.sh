#!/usr/bin/env bash
# Builds the program, its stand-ins and the tests, then runs every test under Mono on an Xvfb display.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build tests/ClPrintMini.Tests.csproj
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
MONO_IOMAP=all xvfb-run -a mono "$runner" tests/bin/Debug/net48/ClPrintMini.Tests.dll
