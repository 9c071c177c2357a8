#!/usr/bin/env bash
# Starts the updater against the update server's stand-in, stubs/update-server, served on localhost:8000.
set -eu
cd "$(dirname "$0")/.."
dotnet build stubs/WindowsFormsApp14 -o stubs/update-server/releases
dotnet build src/PasteBin -o src/PasteBin/bin/start
sed -i 's|key="UpdateServer" value="[^"]*"|key="UpdateServer" value="http://localhost:8000/"|' src/PasteBin/bin/start/Updater.exe.config
python3 -m http.server --bind 127.0.0.1 --directory stubs/update-server 8000 &
server=$!
trap 'kill $server' EXIT
sleep 1
mono src/PasteBin/bin/start/Updater.exe
