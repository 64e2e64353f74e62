#!/usr/bin/env bash
# Installs what the program and its tests need (Debian's packages) and starts the MariaDB server that
# stands in for the ERP's Oracle database (stubs/erp-schema.sql) on 127.0.0.1:$DB_PORT, with a user
# $DB_USER / $DB_PASSWORD that may create databases. Safe to run again: it starts what is not running.
set -euo pipefail
DB_PORT=${DB_PORT:-3306} DB_USER=${DB_USER:-brate} DB_PASSWORD=${DB_PASSWORD:-brate}
DB_DIR=${DB_DIR:-/tmp/brate-mariadb}
need=""
for p in mono-complete mono-fastcgi-server4 nginx mariadb-server mariadb-client; do
  dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi
sql() { mariadb --socket="$DB_DIR/mysqld.sock" -uroot "$@"; }
if ! sql -e "select 1" >/dev/null 2>&1; then
  if [ ! -d "$DB_DIR/data/mysql" ]; then
    mkdir -p "$DB_DIR"
    mariadb-install-db --no-defaults --user=root --datadir="$DB_DIR/data" >"$DB_DIR/install.log" 2>&1
  fi
  mariadbd --no-defaults --user=root --datadir="$DB_DIR/data" --socket="$DB_DIR/mysqld.sock" \
    --pid-file="$DB_DIR/mysqld.pid" --log-error="$DB_DIR/error.log" --port="$DB_PORT" \
    --bind-address=127.0.0.1 --skip-name-resolve --lower-case-table-names=1 \
    --character-set-server=utf8mb4 --collation-server=utf8mb4_bin >/dev/null 2>&1 &
  for _ in $(seq 60); do sql -e "select 1" >/dev/null 2>&1 && break; sleep 1; done
fi
sql -e "CREATE USER IF NOT EXISTS '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASSWORD';
        GRANT ALL ON *.* TO '$DB_USER'@'127.0.0.1' WITH GRANT OPTION"
