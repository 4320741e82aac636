#!/bin/sh
# Builds every part and runs the tests with xunit's console runner under Mono.
set -e
cd "$(dirname "$0")"
dotnet build Ixrodor.sln
cd bin
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" IxrodorTests.dll -noshadow
