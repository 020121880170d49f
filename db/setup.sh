#!/usr/bin/env bash
# Installs MariaDB when it is missing, starts it without systemd when it is not running, and loads db/schema.sql
# (the database zenlerex, its user and starting data) when that database is missing, or always with the argument fresh.
set -euo pipefail
if ! command -v mariadbd >/dev/null && [ ! -x /usr/sbin/mariadbd ]; then
	apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
	mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
	/usr/sbin/mariadbd --user=mysql >/tmp/mariadbd.log 2>&1 &
	for i in $(seq 60); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
fi
if [ "${1:-}" = fresh ] || ! mariadb -e "USE zenlerex" 2>/dev/null; then
	mariadb --default-character-set=utf8mb4 < "$(dirname "$0")/schema.sql"
fi
