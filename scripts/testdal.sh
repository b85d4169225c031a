#!/usr/bin/env bash
# Starts TestDal on the local database (run it where a display is, or under xvfb-run).
set -e
cd "$(dirname "$0")/.."
bash scripts/setup.sh
dotnet build TestDal -v q -nologo >/dev/null
ODBCINI="$PWD/stubs/odbc.ini" exec mono TestDal/bin/Debug/net48/TestDal.exe
