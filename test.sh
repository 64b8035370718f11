#!/bin/sh
# Builds every part, then runs the tests under Mono with xunit's console runner.
set -e
cd "$(dirname "$0")"
dotnet build FleetManager.slnx -nologo -v quiet
MONO_IOMAP=all mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/bin/Debug/net48/FleetManager.Tests.dll "$@"
