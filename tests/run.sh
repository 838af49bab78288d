#!/usr/bin/env bash
# Run as root on Debian: installs Mono, Xvfb and MariaDB from Debian's packages where missing,
# starts MariaDB on loopback with the database and user of the default settings, then builds
# and runs the tests under Xvfb.
set -euo pipefail
cd "$(dirname "$0")/.."
packages="mono-devel libmono-system-windows-forms4.0-cil xvfb xauth mariadb-server"
if ! dpkg -s $packages >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
fi
if ! mysqladmin ping >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  mysqld_safe --user=mysql --bind-address=127.0.0.1 >/dev/null 2>&1 &
  for i in $(seq 60); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -e "CREATE DATABASE IF NOT EXISTS littlequery;
  CREATE USER IF NOT EXISTS 'littlequery'@'localhost' IDENTIFIED BY 'littlequery';
  GRANT ALL ON littlequery.* TO 'littlequery'@'localhost';"
xvfb-run -a dotnet test tests/LittleQuery.Tests.csproj
