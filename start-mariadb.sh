#!/usr/bin/env bash
# Starts MariaDB on this machine when it is not running (installing Debian's mariadb-server when
# missing) and makes the database crud_test and its user crud, which the tests, the CRUD service
# stand-in and the host example use.
set -euo pipefail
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
