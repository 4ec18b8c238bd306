#!/usr/bin/env bash
# bash run.sh: installs what is missing, builds, starts MariaDB, the stand-ins (stubs/Servers), fastcgi-mono-server4
# for src/ and nginx in front of it, all on 127.0.0.1, and prints the service URL. bash run.sh stop: stops them.
# bash run.sh test: starts them, runs the tests and stops what it started.
set -e
cd "$(dirname "$0")"
R=$PWD/.run
stop() {
  [ -f $R/nginx.pid ] && nginx -p $R -c $R/nginx.conf -s stop || true
  for p in $R/*.pid; do [ -f $p ] && kill $(cat $p) 2>/dev/null || true; rm -f $p; done
}
if [ "$1" = stop ]; then stop; exit; fi
stop; mkdir -p $R
{ command -v mono && command -v nginx && command -v mariadbd && command -v fastcgi-mono-server4; } >/dev/null || {
  apt-get update -qq; DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete mono-fastcgi-server4 nginx-light mariadb-server >/dev/null; }
dotnet build src -v q -nologo; dotnet build stubs/Servers -v q -nologo
[ -d $R/db ] || mariadb-install-db --user=root --datadir=$R/db --auth-root-authentication-method=normal >/dev/null
mariadbd --no-defaults --user=root --datadir=$R/db --socket=$R/db.sock --port=3307 --bind-address=127.0.0.1 --pid-file=$R/db.pid --log-error=$R/db.log &
for i in $(seq 60); do [ -S $R/db.sock ] && break; sleep 0.5; done
mariadb --socket=$R/db.sock -uroot -e "create database if not exists bookdb; create user if not exists book@'127.0.0.1' identified by 'book'; grant all on bookdb.* to book@'127.0.0.1'"
dotnet stubs/Servers/bin/Debug/net10.0/Servers.dll >$R/stubs.log 2>&1 & echo $! >$R/stubs.pid
MONO_IOMAP=all fastcgi-mono-server4 --applications=/:$PWD/src --socket=tcp:127.0.0.1:9000 >$R/fastcgi.log 2>&1 & echo $! >$R/fastcgi.pid
cat >$R/nginx.conf <<CONF
pid $R/nginx.pid; error_log $R/nginx.log;
events {}
http { server { listen 127.0.0.1:8080; root $PWD/src; access_log off;
  location / { include /etc/nginx/fastcgi_params; fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    fastcgi_param PATH_INFO ""; fastcgi_pass 127.0.0.1:9000; } } }
CONF
nginx -p $R -c $R/nginx.conf
echo "service: http://127.0.0.1:8080/GetBookByISBN.svc"
if [ "$1" = test ]; then
  trap stop EXIT
  dotnet test tests
fi
