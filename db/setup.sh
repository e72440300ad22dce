#!/usr/bin/env bash
# Installs MariaDB from Debian's packages when it is missing, starts it, and creates the main and
# older databases (and their *_test copies for the tests), their user and the schema.
# Safe to run again: tables and the user are created only when missing. Run as root.
set -e
cd "$(dirname "$0")"

if ! command -v mariadbd >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi

if ! mariadb-admin ping --silent >/dev/null 2>&1; then
  service mariadb start || { mkdir -p /run/mysqld; chown mysql:mysql /run/mysqld; (mariadbd-safe >/dev/null 2>&1 &); }
  for i in $(seq 60); do mariadb-admin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi

for db in sistem_takip sistem_takip_test; do
  mariadb -e "CREATE DATABASE IF NOT EXISTS $db CHARACTER SET utf8mb4"
  mariadb "$db" < takip.sql
done
for db in sistem_eski sistem_eski_test; do
  mariadb -e "CREATE DATABASE IF NOT EXISTS $db CHARACTER SET utf8mb4"
  mariadb "$db" < eski.sql
done

for host in localhost 127.0.0.1; do
  mariadb -e "CREATE USER IF NOT EXISTS 'takip'@'$host' IDENTIFIED BY 'takip';
              GRANT ALL ON \`sistem\_%\`.* TO 'takip'@'$host';"
done
