#!/usr/bin/env bash
# Installs what is missing, starts the database, builds everything and runs every test.
set -e
cd "$(dirname "$0")/.."
bash scripts/setup.sh
export ODBCINI="$PWD/stubs/odbc.ini"
dotnet build Backend.sln -v q -nologo
# The SQL Server stand-in for the SqlClient connectors' tests, on port 14330.
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 14330 &
server=$!
trap 'kill $server' EXIT
for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/14330) 2>/dev/null && break; sleep 0.2; done
dotnet test tests/Backend.Tests --no-build -nologo
timeout 600 xvfb-run -a mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/TestDal.Tests/bin/Debug/net48/TestDal.Tests.dll -noappdomain -parallel none
