#!/usr/bin/env bash
# Installs what is missing, (re)creates the database on PostgreSQL from src/App_Data/Database.sql and the sample rows,
# starts the SQL Server stand-in (stubs/SqlServer) on 127.0.0.1:1433, builds src/ and serves it on
# http://127.0.0.1:8080 (nginx -> mono-fastcgi-server4 on 127.0.0.1:9000). Logs and pid files go to run/.
set -e
cd "$(dirname "$0")"

need=""
for p in mono-complete mono-fastcgi-server4 nginx-light postgresql; do
    dpkg -s $p >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $need
fi

./stop.sh
mkdir -p run/tmp

read pgversion pgcluster pgstatus <<< "$(pg_lsclusters -h | awk 'NR == 1 { print $1, $2, $4 }')"
if [ "$pgstatus" != online ]; then
    pg_ctlcluster $pgversion $pgcluster start
    echo "$pgversion $pgcluster" > run/postgresql.cluster
fi
runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 <<'SQL'
DROP DATABASE IF EXISTS zeus WITH (FORCE);
DROP ROLE IF EXISTS zeus;
CREATE ROLE zeus LOGIN PASSWORD 'zeus';
CREATE DATABASE zeus OWNER zeus;
SQL
PGPASSWORD=zeus psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U zeus -d zeus \
    -f src/App_Data/Database.sql -f stubs/SqlServer/SampleRows.sql

dotnet build stubs/SqlServer
nohup dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll > run/sqlserver.log 2>&1 &
echo $! > run/sqlserver.pid
for i in $(seq 30); do
    (echo > /dev/tcp/127.0.0.1/1433) 2>/dev/null && break
    sleep 1
done

dotnet build src

nohup fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 \
    > run/fastcgi.log 2>&1 &
echo $! > run/fastcgi.pid

nginx -p "$PWD/" -c conf/nginx.conf -e run/nginx-error.log

for i in $(seq 60); do
    if curl -sf 'http://127.0.0.1:8080/REST/v1/LanguagePack?page=Main&lang=en-US' > /dev/null; then
        echo "serving on http://127.0.0.1:8080"
        exit 0
    fi
    sleep 1
done
echo "the service did not answer; see run/*.log" >&2
exit 1
