#!/usr/bin/env bash
# Stand-in for SQL Server: MariaDB in MSSQL mode (it accepts the code's [bracket] quoting).
# Starts it, if it is not running, with its own data folder on 127.0.0.1, then creates the
# databases and the user that the tests' and the example's App.config name, and loads sql/.
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
port=3307
data=${HCUTILITY_DB_DIR:-/tmp/hcutility-mariadb}
sock=$data/mariadb.sock
if ! mariadb-admin --socket="$sock" ping >/dev/null 2>&1; then
  if [ ! -d "$data/mysql" ]; then
    mariadb-install-db --no-defaults --user=root --datadir="$data" --auth-root-authentication-method=socket --skip-test-db >/dev/null
  fi
  setsid mariadbd --no-defaults --user=root --datadir="$data" --socket="$sock" --port="$port" --bind-address=127.0.0.1 \
    --sql-mode=MSSQL --log-error="$data/error.log" --pid-file="$data/mariadb.pid" </dev/null >/dev/null 2>&1 &
  for _ in $(seq 60); do
    mariadb-admin --socket="$sock" ping >/dev/null 2>&1 && break
    sleep 0.5
  done
  mariadb-admin --socket="$sock" ping >/dev/null || { cat "$data/error.log" >&2; exit 1; }
fi
# hcutility is the default database; hcutility_other is the second one that the tests name.
for db in hcutility hcutility_other; do
  mariadb --socket="$sock" -e "CREATE DATABASE IF NOT EXISTS $db;
    CREATE USER IF NOT EXISTS 'hcutility'@'%' IDENTIFIED BY 'hcutility';
    GRANT ALL ON $db.* TO 'hcutility'@'%';"
  cat "$top/sql/schema.sql" "$top/sql/demo.sql" | mariadb --socket="$sock" "$db"
done
echo "MariaDB (SQL Server stand-in) is running on 127.0.0.1:$port"
