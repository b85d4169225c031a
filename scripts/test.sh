#!/usr/bin/env bash
# Installs what is missing, starts the database, builds everything and runs every test.
set -e
cd "$(dirname "$0")/.."
bash scripts/setup.sh
export ODBCINI="$PWD/stubs/odbc.ini"
dotnet build Backend.sln -v q -nologo
dotnet test tests/Backend.Tests --no-build -nologo
timeout 600 xvfb-run -a mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/TestDal.Tests/bin/Debug/net48/TestDal.Tests.dll -noappdomain -parallel none
