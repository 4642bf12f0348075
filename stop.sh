#!/usr/bin/env bash
# Stops what start.sh started, one process at a time, by the pid files in run/.
cd "$(dirname "$0")"
for f in run/nginx.pid run/fastcgi.pid run/sqlserver.pid; do
    if [ -f $f ]; then
        kill $(cat $f) 2>/dev/null
        rm -f $f
    fi
done
if [ -f run/postgresql.cluster ]; then
    pg_ctlcluster $(cat run/postgresql.cluster) stop
    rm -f run/postgresql.cluster
fi
exit 0
