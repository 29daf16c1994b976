#!/usr/bin/env bash
# Stand-in for the SQL Server database: a private MariaDB in MSSQL mode on 127.0.0.1, in a data
# directory of its own under run/, loaded with the schema and the seed. Does nothing when it runs.
set -e
here=$(cd "$(dirname "$0")" && pwd)
run="$here/run"
port=${ACM_DB_PORT:-13306}
if [ -f "$run/pid" ] && kill -0 "$(cat "$run/pid")" 2>/dev/null; then
    exit 0
fi
rm -rf "$run"
mkdir -p "$run"
mariadb-install-db --no-defaults --datadir="$run/data" --user=root --auth-root-authentication-method=normal >"$run/install.log" 2>&1
mariadbd --no-defaults --datadir="$run/data" --socket="$run/mysqld.sock" --port="$port" --bind-address=127.0.0.1 \
    --user=root --sql-mode=MSSQL --pid-file="$run/mariadbd.pid" >"$run/mariadbd.log" 2>&1 &
echo $! >"$run/pid"
sql() { mariadb --no-defaults --socket="$run/mysqld.sock" -uroot "$@"; }
for i in $(seq 60); do
    sql -e 'SELECT 1' >/dev/null 2>&1 && break
    sleep 1
done
sql -e "CREATE DATABASE ApprovalCenter; CREATE USER 'acm'@'127.0.0.1' IDENTIFIED BY 'acm-local'; GRANT ALL ON ApprovalCenter.* TO 'acm'@'127.0.0.1';"
sql ApprovalCenter <"$here/../../src/SYSALIN.ApprovalCenterMiddleWare.DAL/Database/ApprovalCenter.sql"
sql ApprovalCenter <"$here/seed.sql"
echo "database: 127.0.0.1:$port"
