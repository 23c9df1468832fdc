#!/bin/bash
# bash run.sh: installs what is missing, starts PostgreSQL, builds and runs the tests.
# bash run.sh web: the same, then serves the web app at http://127.0.0.1:$PORT/ (PORT defaults to 8080)
# through mono-fastcgi-server4 (on 127.0.0.1:$FASTCGI_PORT, 9000) behind nginx, instead of running the tests.
# bash run.sh stop: stops the web app's servers.
set -e
cd "$(dirname "$0")"
PORT=${PORT:-8080}
FASTCGI_PORT=${FASTCGI_PORT:-9000}
web=/tmp/personalfinance-web

if [ "$1" = stop ]; then
    for pid in $web/*.pid; do
        [ -f "$pid" ] && kill "$(cat "$pid")" 2>/dev/null || true
        rm -f "$pid"
    done
    exit 0
fi

packages="mono-complete postgresql locales mono-fastcgi-server4 nginx-light"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
fi
# The console programs run under cs_CZ.UTF-8.
if ! locale -a | grep -qx cs_CZ.utf8; then
    sed -i 's/^# *cs_CZ.UTF-8 UTF-8/cs_CZ.UTF-8 UTF-8/' /etc/locale.gen
    locale-gen
fi

service postgresql start
runuser -u postgres -- psql -q <<'SQL'
DO $$ BEGIN
  IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'personalfinance') THEN
    CREATE ROLE personalfinance LOGIN CREATEDB PASSWORD 'personalfinance';
  END IF;
END $$;
SQL

dotnet build PersonalFinance.slnx
if [ "$1" != web ]; then
    dotnet test PersonalFinance.slnx --no-build
    exit
fi

bash "$0" stop
mkdir -p $web
site=$PWD/002_PersonalFinanceWebApp/src/PersonalFinance.WebApp
cat > $web/nginx.conf <<CONF
pid $web/nginx.pid;
error_log $web/nginx.log;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:$PORT;
        root $site;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
        }
    }
}
CONF
setsid fastcgi-mono-server4 /applications=/:"$site" \
    /socket=tcp:127.0.0.1:$FASTCGI_PORT </dev/null >$web/fastcgi.log 2>&1 &
echo $! > $web/fastcgi.pid
nginx -c $web/nginx.conf
echo "Serving http://127.0.0.1:$PORT/ (stop: bash run.sh stop)"
