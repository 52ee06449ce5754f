#!/usr/bin/env bash
# Installs what is missing (Debian's packages), starts MariaDB if it is not running and loads sql/.
set -euo pipefail
cd "$(dirname "$0")/.."

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v mysqld >/dev/null || need+=(mariadb-server)
command -v odbcinst >/dev/null || need+=(unixodbc)
[ -e /usr/lib/x86_64-linux-gnu/odbc/libmaodbc.so ] || ls /usr/lib/*/odbc/libmaodbc.so >/dev/null 2>&1 || need+=(odbc-mariadb)
if [ ${#need[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

if ! mysqladmin ping --silent >/dev/null 2>&1; then
    service mariadb start >/dev/null 2>&1 || (mysqld_safe >/dev/null 2>&1 &)
    for _ in $(seq 60); do mysqladmin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi

python3 scripts/makeshn.py

for f in sql/*.sql; do
    mysql < "$f"
done
