#!/usr/bin/env bash
# ./run.sh test   build, start everything, run the tests, stop what it started
# ./run.sh start  build, start everything, serve http://127.0.0.1:8080/erp/ until interrupted
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
export MONO_IOMAP=all
missing=""
for p in mono-complete mono-fastcgi-server4 nginx-light postgresql; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi

dotnet build stubs/SqlServer -c Release -o build/sqlserver -nologo -v q
dotnet build stubs/DevExpress -c Release -o build/devexpress -nologo -v q
mkdir -p src/Bin && cp build/devexpress/*.dll src/Bin/
[ "${1:-}" = test ] && dotnet build tests -nologo -v q

PIDS=()
stop() { for p in "${PIDS[@]}"; do kill "$p" 2>/dev/null || true; done; }
trap stop EXIT

PGVER=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_ctlcluster "$PGVER" main start 2>/dev/null || true
psql_() { su postgres -c "psql -q -v ON_ERROR_STOP=1 $*"; }
psql_ "-c \"alter user postgres password 'postgres'\" -c 'drop database if exists erp' -c 'create database erp'"
psql_ "-d erp -f '$ROOT/db/schema.sql' -f '$ROOT/db/seed.sql'" >/dev/null
export ERP_DB="Host=127.0.0.1;Username=postgres;Password=postgres;Database=erp"
export ERP_URL="http://127.0.0.1:8080/erp/"

dotnet build/sqlserver/SqlServer.dll 1433 "$ERP_DB" & PIDS+=($!)
fastcgi-mono-server4 --applications=/erp:"$ROOT/src" --socket=tcp:127.0.0.1:9000 >build/fastcgi.log 2>&1 & PIDS+=($!)
mkdir -p build/nginx
cat > build/nginx/nginx.conf <<CONF
pid $ROOT/build/nginx/nginx.pid;
error_log $ROOT/build/nginx/error.log;
events {}
http {
  access_log off;
  client_body_temp_path $ROOT/build/nginx;
  server {
    listen 127.0.0.1:8080;
    root $ROOT/src;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:9000;
    }
  }
}
CONF
nginx -c "$ROOT/build/nginx/nginx.conf" -g 'daemon off;' & PIDS+=($!)
for i in $(seq 120); do
  curl -s -o /dev/null -w '%{http_code}' "${ERP_URL}none.aspx" | grep -q 404 && break
  sleep 1
done

if [ "${1:-}" = test ]; then
  dotnet test tests --no-build -nologo
else
  for p in TransactionCharge RiskProfileParameterPopUp DISMasterUpload GenerateQtrTransfers; do echo "${ERP_URL}management/$p.aspx"; done
  wait
fi
