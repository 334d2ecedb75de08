#!/usr/bin/env bash
# Starts the API replacement on 127.0.0.1:5087, waits until it listens, runs the example, stops it.
set -e
cd "$(dirname "$0")/.."
dotnet build example/Example.csproj -v q -nologo
dotnet build stubs/FirstLookServer/FirstLookServer.csproj -v q -nologo
dotnet stubs/FirstLookServer/bin/Debug/net10.0/FirstLookServer.dll --urls http://127.0.0.1:5087 &
server=$!
trap 'kill $server' EXIT
until (echo > /dev/tcp/127.0.0.1/5087) 2>/dev/null; do sleep 0.2; done
dotnet run --no-build --project example
