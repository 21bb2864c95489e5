#!/usr/bin/env bash
# Builds the solution, starts PostgreSQL with the stand-in database, the SQL Server stand-in and
# the REST API stand-in on 127.0.0.1, runs the given command against them and stops them again.
# Settings (environment, with defaults): DOCGEN_PG_PORT, DOCGEN_SQL_PORT, DOCGEN_API_PORT,
# DOCGEN_API_KEY, DOCGEN_API_BILDER (folder of the signature images N.png).
set -eu
cd "$(dirname "$0")/.."
export DOCGEN_PG_PORT=${DOCGEN_PG_PORT:-5433} DOCGEN_SQL_PORT=${DOCGEN_SQL_PORT:-14330} DOCGEN_API_PORT=${DOCGEN_API_PORT:-5080}
export DOCGEN_API_KEY=${DOCGEN_API_KEY:-docgen-key}
tmp=$(mktemp -d)
export DOCGEN_API_BILDER=${DOCGEN_API_BILDER:-$tmp/bilder}
export DOCGEN_PG="Host=127.0.0.1;Port=$DOCGEN_PG_PORT;Username=postgres;Database=docgen"
mkdir -p "$DOCGEN_API_BILDER" "$tmp/pg"
as=()
if [ "$(id -u)" = 0 ]; then chmod 755 "$tmp"; chown postgres "$tmp/pg"; as=(runuser -u postgres --); fi
pg=/usr/lib/postgresql/15/bin
pids=()
stop() {
  [ ${#pids[@]} -gt 0 ] && kill "${pids[@]}" 2>/dev/null
  "${as[@]}" "$pg/pg_ctl" -D "$tmp/pg" -m fast stop >/dev/null 2>&1
  rm -rf "$tmp"
}
trap stop EXIT
dotnet build DOCGEN.slnx -v q -nologo
"${as[@]}" "$pg/initdb" -D "$tmp/pg" -A trust -U postgres >/dev/null
"${as[@]}" "$pg/pg_ctl" -D "$tmp/pg" -l "$tmp/pg/log" -o "-p $DOCGEN_PG_PORT -k $tmp/pg -c listen_addresses=127.0.0.1" -w start >/dev/null
psql -h 127.0.0.1 -p "$DOCGEN_PG_PORT" -U postgres -qc "create database docgen"
psql -h 127.0.0.1 -p "$DOCGEN_PG_PORT" -U postgres -d docgen -q -v ON_ERROR_STOP=1 -f stubs/SqlServer/docgen.sql
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll & pids+=($!)
dotnet stubs/RestApi/bin/Debug/net10.0/RestApi.dll & pids+=($!)
for port in "$DOCGEN_SQL_PORT" "$DOCGEN_API_PORT"; do
  for i in $(seq 50); do (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.2; done
done
"$@"
