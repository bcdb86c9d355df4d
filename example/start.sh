#!/bin/sh
# Starts QuaraRia on the simulated phone: makes the sign-in stand-in's certificate once (stubs/make-cert.sh, which
# needs root to make the machine trust it), runs the server stand-in (stubs/ApiServer) in the background while the
# app runs, then the example host. Type tap/type/back/wait/show/quit lines; the end of input stops it.
set -e
cd "$(dirname "$0")/.."
[ -s stubs/ApiServer/certs/server.crt ] || stubs/make-cert.sh >&2
dotnet build stubs/ApiServer/ApiServer.csproj -v q -nologo >&2
dotnet build example/QuaraRia.Example.csproj -v q -nologo >&2
dotnet stubs/ApiServer/bin/Debug/net10.0/ApiServer.dll >/dev/null 2>&1 &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
until curl -s -o /dev/null http://127.0.0.1:5080/; do sleep 0.2; done
dotnet example/bin/Debug/net10.0/QuaraRia.Example.dll
