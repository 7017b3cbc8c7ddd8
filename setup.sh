#!/usr/bin/env bash
# Installs and starts what the service and its tests need: MariaDB and pyftpdlib (the FTP
# stand-ins). Idempotent; run as root.
set -e
here=$(cd "$(dirname "$0")" && pwd)
missing=""
for p in mariadb-server python3-pyftpdlib; do
    dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi
service mariadb start
mariadb <<SQL
CREATE DATABASE IF NOT EXISTS tollxpert;
CREATE USER IF NOT EXISTS 'profiler'@'localhost' IDENTIFIED BY 'profiler';
CREATE USER IF NOT EXISTS 'profiler'@'127.0.0.1' IDENTIFIED BY 'profiler';
GRANT ALL PRIVILEGES ON tollxpert.* TO 'profiler'@'localhost';
GRANT ALL PRIVILEGES ON tollxpert.* TO 'profiler'@'127.0.0.1';
SQL
mariadb tollxpert < "$here/src/schema.sql"
