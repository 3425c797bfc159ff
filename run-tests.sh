#!/usr/bin/env bash
# Builds the whole solution and runs every test.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build TELTATRO.CRUD.sln -v q -nologo
dotnet test TELTATRO.CRUD.sln --no-build -nologo
