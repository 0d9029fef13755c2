#!/usr/bin/env bash
# Starts the web application on 127.0.0.1: Debian's fastcgi-mono-server4 behind Debian's nginx.
#   start.sh [port]        builds the site if needed and serves it on http://127.0.0.1:<port>/ (default 8080);
#                          also starts the PubMed stand-in (stubs/PubMed) at the port of Web.config's PubMedServiceAddress,
#                          and Debian's PostgreSQL with the SQL Server stand-in (stubs/SqlServer) on 127.0.0.1:1433
#   start.sh stop [port]   stops them
set -eu
cd "$(dirname "$0")"
SITE=$(pwd)
if [ "${1:-}" = stop ]; then STOP=1; shift; else STOP=0; fi
PORT=${1:-${BTERM_PORT:-8080}}
FCGIPORT=$((PORT + 1000))
RUN=/tmp/bterm-web-$PORT

stop() {
  for name in sqlserver pubmed nginx fastcgi; do
    [ -f "$RUN/$name.pid" ] || continue
    pid=$(cat "$RUN/$name.pid")
    kill "$pid" 2>/dev/null || true
    for i in $(seq 1 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
    kill -9 "$pid" 2>/dev/null || true
    rm -f "$RUN/$name.pid"
  done
}
if [ $STOP = 1 ]; then stop; echo "stopped"; exit 0; fi
stop

[ -f bin/BTermServices.dll ] || dotnet build BTermServices.csproj
mkdir -p "$RUN" App_Data/Temp Uploads
sed -e "s|SITEROOT|$SITE|g; s|RUNDIR|$RUN|g; s|FCGIPORT|$FCGIPORT|g; s|PORT|$PORT|g" nginx.conf.template > "$RUN/nginx.conf"
listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
SQLSERVER=../stubs/SqlServer/bin/Debug/net48/SqlServerStandIn.exe
[ -f $SQLSERVER ] || dotnet build ../stubs/SqlServer/SqlServerStandIn.csproj
if ! listening 1433; then
  if ! listening 5432; then pg_ctlcluster "$(ls /etc/postgresql | tail -1)" main start; fi
  su postgres -c "psql -q -c \"ALTER USER postgres PASSWORD 'postgres'\"" >/dev/null
  nohup mono $SQLSERVER 1433 > "$RUN/sqlserver.log" 2>&1 &
  echo $! > "$RUN/sqlserver.pid"
  for i in $(seq 1 30); do listening 1433 && break; sleep 1; done
fi
PUBMED=../stubs/PubMed/bin/Debug/net48/PubMedStandIn.exe
PMPORT=$(grep -o 'PubMedServiceAddress" value="http://127.0.0.1:[0-9]*' Web.config | grep -o '[0-9]*$')
[ -f $PUBMED ] || dotnet build ../stubs/PubMed/PubMedStandIn.csproj
if ! curl -s -o /dev/null "http://127.0.0.1:$PMPORT/"; then
  nohup mono $PUBMED "$PMPORT" > "$RUN/pubmed.log" 2>&1 &
  echo $! > "$RUN/pubmed.pid"
fi
nohup fastcgi-mono-server4 /applications=/:"$SITE"/ /socket=tcp:127.0.0.1:$FCGIPORT > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
nginx -c "$RUN/nginx.conf"
for i in $(seq 1 60); do
  if [ "$(curl -s -o /dev/null -w "%{http_code}" "http://127.0.0.1:$PORT/Error/Error")" = 404 ]; then echo "serving http://127.0.0.1:$PORT/ (stop: $0 stop $PORT)"; exit 0; fi
  sleep 1
done
echo "the site did not answer; see $RUN/fastcgi.log" >&2
exit 1
