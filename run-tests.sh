#!/usr/bin/env bash
# Builds the whole solution and runs every test. The MySQL tests need MariaDB: it is installed
# (Debian's mariadb-server) when missing and started when not running, and a test database and
# user are made; CRUD_MYSQL_CONNECTION tells the tests where it is.
set -euo pipefail
cd "$(dirname "$0")"

if ! mysqladmin ping --silent >/dev/null 2>&1; then
  if ! command -v mysqld_safe >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
  fi
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (mysqld_safe --local-infile=1 >/dev/null 2>&1 &)
  for _ in $(seq 60); do mysqladmin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -uroot -e "SET GLOBAL local_infile = 1;
  CREATE DATABASE IF NOT EXISTS crud_test;
  CREATE USER IF NOT EXISTS 'crud'@'localhost' IDENTIFIED BY 'crud';
  GRANT ALL ON crud_test.* TO 'crud'@'localhost';"
export CRUD_MYSQL_CONNECTION="${CRUD_MYSQL_CONNECTION:-Server=localhost;Port=3306;Database=crud_test;User ID=crud;Password=crud;AllowUserVariables=true;AllowLoadLocalInfile=true}"

dotnet build TELTATRO.CRUD.sln -v q -nologo
dotnet test TELTATRO.CRUD.sln --no-build -nologo
