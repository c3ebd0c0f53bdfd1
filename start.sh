#!/bin/bash
# Builds Back end and its stand-ins, starts the stand-ins, the FastCGI server for src/ and nginx,
# and serves http://127.0.0.1:8080/Service.asmx until Ctrl-C.
set -e
cd "$(dirname "$0")"
dotnet build src
dotnet build stubs
mono stubs/bin/Stubs.exe &
pids=$!
MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
pids="$pids $!"
nginx -p "$PWD" -c "$PWD/nginx.conf" -e stderr &
pids="$pids $!"
trap 'kill $pids' INT TERM
wait
