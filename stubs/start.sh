#!/bin/bash
# Starts InstallTools under Mono with the stand-ins of stubs/: builds it, copies the registry seed
# once into the state folder (default /tmp/installtools, or $STATE) and runs the program there.
set -e
cd "$(dirname "$0")/.."
STATE=${STATE:-/tmp/installtools}
dotnet build src/InstallTools.csproj -c Release -nologo -v q
if [ ! -d "$STATE/registry" ]; then
    mkdir -p "$STATE"
    cp -r stubs/registry "$STATE/registry"
fi
MONO_IOMAP=all MONO_REGISTRY_PATH="$STATE/registry" mono src/bin/Release/net48/InstallTools.exe
