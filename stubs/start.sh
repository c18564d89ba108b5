#!/bin/bash
# Starts InstallTools under Mono with the stand-ins of stubs/: builds it, copies the registry seed
# once into the state folder (default /tmp/installtools, or $STATE), zips each folder of
# stubs/packages to NAME.zip there and serves them on 127.0.0.1:8000 (the download server that
# src/Config.xml names) while the program runs.
set -e
cd "$(dirname "$0")/.."
STATE=${STATE:-/tmp/installtools}
dotnet build src/InstallTools.csproj -c Release -nologo -v q
if [ ! -d "$STATE/registry" ]; then
    mkdir -p "$STATE"
    cp -r stubs/registry "$STATE/registry"
fi
mkdir -p "$STATE/packages"
for package in stubs/packages/*/; do
    name=$(basename "$package")
    rm -f "$STATE/packages/$name.zip"
    python3 -m zipfile -c "$STATE/packages/$name.zip" "$package"*
done
python3 -m http.server 8000 --bind 127.0.0.1 --directory "$STATE/packages" > "$STATE/packages.log" 2>&1 &
trap "kill $!" EXIT
MONO_IOMAP=all MONO_REGISTRY_PATH="$STATE/registry" mono src/bin/Release/net48/InstallTools.exe
