#!/usr/bin/env bash
# Builds and starts the site on http://127.0.0.1:8080/ with the SQL Server stand-in of stubs/
# on the port that src/Web.config names; Ctrl-C stops all that it started.
set -e
cd "$(dirname "$0")"
dotnet build src
dotnet build stubs
trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap exit INT TERM
mono stubs/bin/Debug/net48/SqlServerStub.exe 14330 stubs &
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD" -c nginx.conf &
wait -n
