#!/bin/sh
# The start: the game's server stand-in (stubs/server) in the background, then the host for the given frames.
cd "$(dirname "$0")"
dotnet build stubs/server/Server.csproj -v q -nologo > /dev/null || exit 1
dotnet stubs/server/bin/Debug/net10.0/Server.dll stubs/server/site 8090 &
server=$!
dotnet build host/Host.csproj -v q -nologo -clp:ErrorsOnly > /dev/null || { kill $server; exit 1; }
dotnet run --no-build --project host/Host.csproj -- "${1:-600}" data data/lua
kill $server
