#!/usr/bin/env bash
# Builds the whole solution and runs every test. The MySQL, HTTP and component tests need MariaDB:
# start-mariadb.sh starts it (installing it when missing) with a test database and user, and
# CRUD_MYSQL_CONNECTION tells the tests where it is.
set -euo pipefail
cd "$(dirname "$0")"
bash start-mariadb.sh
export CRUD_MYSQL_CONNECTION="${CRUD_MYSQL_CONNECTION:-Server=localhost;Port=3306;Database=crud_test;User ID=crud;Password=crud;AllowUserVariables=true;AllowLoadLocalInfile=true}"

dotnet build TELTATRO.CRUD.sln -v q -nologo
dotnet test TELTATRO.CRUD.sln --no-build -nologo
