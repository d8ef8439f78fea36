#!/usr/bin/env bash
# Installs PostgreSQL with apt-get when it is missing, starts it, sets the password of the default
# connection string and recreates the database activos from stubs/erp.sql and src/Database/activos.sql.
set -euo pipefail
cd "$(dirname "$0")/.."

if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -q
    apt-get install -y -q postgresql
fi

if [ -z "$(pg_lsclusters -h)" ]; then
    pg_createcluster "$(ls /usr/lib/postgresql | sort -n | tail -1)" main
fi
pg_lsclusters -h | while read -r version cluster port status rest; do
    if [ "$status" != "online" ]; then
        pg_ctlcluster "$version" "$cluster" start
    fi
done

for _ in $(seq 1 30); do
    pg_isready -q -h localhost -p 5432 && break
    sleep 1
done

psql_postgres() {
    runuser -u postgres -- psql -v ON_ERROR_STOP=1 -q "$@"
}

psql_postgres -c "ALTER USER postgres PASSWORD 'postgres'"
psql_postgres -c "SET client_min_messages = warning" -c "DROP DATABASE IF EXISTS activos WITH (FORCE)"
psql_postgres -c "CREATE DATABASE activos"
psql_postgres -d activos < stubs/erp.sql
psql_postgres -d activos < src/Database/activos.sql
echo "database activos ready"
