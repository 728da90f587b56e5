#!/usr/bin/env bash
# Starts the game: the server stand-in on 127.0.0.1 (port $SHANGHAI_PORT, default 5080) and the
# Player, which reads the typed commands from standard input. Arguments go to the Player (a scene).
set -euo pipefail
cd "$(dirname "$0")"
port="${SHANGHAI_PORT:-5080}"
dotnet build Shanghai.sln -v q -nologo >/dev/null
dotnet stubs/Server/bin/Debug/net10.0/Server.dll "$port" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for _ in $(seq 50); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.1; done
export SHANGHAI_SERVER="http://127.0.0.1:$port/nsh"
dotnet stubs/Player/bin/Debug/net10.0/Player.dll "$@"
