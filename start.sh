#!/usr/bin/env bash
# Starts the web panel and everything it needs on this machine, in order: PostgreSQL, the SQL
# Server stand-in, the APS Server stand-in, the mail server, the IP camera stand-in (a still
# image over HTTP on 127.0.0.1:8091, stubs/camera/camera.py), FastCGI Mono server and nginx.
# The database is created and loaded when it does not exist yet; with --fresh it is loaded anew.
# Logs and pids are in .run/.
set -e
top=$(cd "$(dirname "$0")" && pwd)
run="$top/.run"
site="$top/001_APSWeb/src"
pg="postgresql://aps:aps@127.0.0.1:5432/aps"
mkdir -p "$run/nginx" "$run/mail/tmp" "$run/mail/new" "$run/mail/cur"   # the Maildir of the mail server
export MONO_IOMAP=all

wait_port() {
    for i in $(seq 1 120); do
        (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
        sleep 0.5
    done
    echo "nothing answers on port $1" >&2
    return 1
}

stop() {
    if [ -f "$run/$1.pid" ]; then
        kill "$(cat "$run/$1.pid")" 2>/dev/null || true
        rm -f "$run/$1.pid"
    fi
}

start() {
    name=$1; shift
    stop "$name"
    nohup "$@" >"$run/$name.log" 2>&1 &
    echo $! >"$run/$name.pid"
}

# build the site, the stand-in and the client files
dotnet build "$top/APSWeb.sln" -c Release -v q -nologo
"$top/tools/client-assets.sh"

# PostgreSQL, and the database when it is not there yet
pg_ctlcluster 15 main start 2>/dev/null || true
wait_port 5432
if [ "$1" = "--fresh" ]; then
    stop sqlserver
    su postgres -c "psql -q -c 'drop database if exists aps'"
fi
if ! su postgres -c "psql -tAc \"select 1 from pg_database where datname = 'aps'\"" | grep -q 1; then
    su postgres -c "psql -q -c \"create role aps login password 'aps'\"" 2>/dev/null || true
    su postgres -c "psql -q -c 'create database aps owner aps'"
    for f in schema.sql translations.sql data.sql; do
        psql "$pg" -q -v ON_ERROR_STOP=1 -f "$top/database/$f"
    done
fi

# the SQL Server stand-in on 1433 and the APS Server stand-in
start sqlserver env SQLSTANDIN_PG="Host=127.0.0.1;Port=5432;Username=aps;Password=aps;Database=aps" \
    dotnet "$top/stubs/sqlserver/bin/Release/net10.0/SqlServerStandIn.dll"
wait_port 1433
start apsserver "$top/stubs/apsserver/apsserver.sh" "$pg"

# the mail server on 2525 (settings SMTP_Host, SMTP_Port)
start mail /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$run/mail"
wait_port 2525

# the IP camera stand-in on 8091 (the URL stored for the camera in Kamery)
start camera /usr/bin/python3 "$top/stubs/camera/camera.py" 8091
wait_port 8091

# the site: FastCGI Mono server on 9000 behind nginx on 8080
start fastcgi fastcgi-mono-server4 /applications=/:"$site"/ /socket=tcp:127.0.0.1:9000
wait_port 9000
sed -e "s#@RUN@#$run#g" -e "s#@SITE@#$site#g" "$top/tools/nginx.conf" >"$run/nginx.conf"
[ -f "$run/nginx.pid" ] && nginx -c "$run/nginx.conf" -s stop 2>/dev/null || true
nginx -c "$run/nginx.conf"
wait_port 8080

echo "The web panel runs at http://127.0.0.1:8080/ - first login: admin, password admin"
