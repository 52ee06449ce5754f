#!/usr/bin/env bash
# Build and test: the setup, then the build of the solution and its tests.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/setup.sh
dotnet build ZoneServer.sln -nologo -v q
export LD_LIBRARY_PATH="$PWD/tests/ZoneServer.Tests/bin/Debug/net48${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
dotnet test ZoneServer.sln --no-build -nologo
