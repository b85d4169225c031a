#!/usr/bin/env bash
# Installs what is missing (Debian packages), starts the local MariaDB and loads db/schema.sql
# into database devdb for user testuser.
set -e
cd "$(dirname "$0")/.."
packages="mariadb-server unixodbc odbc-mariadb mono-complete xvfb"
missing=$(for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
  service mariadb start >/dev/null
fi
mariadb -uroot <<'SQL'
CREATE DATABASE IF NOT EXISTS devdb;
CREATE USER IF NOT EXISTS 'testuser'@'localhost' IDENTIFIED BY 'your_password';
GRANT ALL ON devdb.* TO 'testuser'@'localhost';
SQL
mariadb -uroot devdb < db/schema.sql
