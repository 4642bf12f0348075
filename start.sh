#!/usr/bin/env bash
# Installs what is missing, builds src/ and serves it on http://127.0.0.1:8080
# (nginx -> mono-fastcgi-server4 on 127.0.0.1:9000). Logs and pid files go to run/.
set -e
cd "$(dirname "$0")"

need=""
for p in mono-complete mono-fastcgi-server4 nginx-light; do
    dpkg -s $p >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $need
fi

./stop.sh
mkdir -p run/tmp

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
