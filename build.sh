#!/usr/bin/env bash
# Installs what the build and the program need (Debian packages, once), builds every part into
# out/, builds the native stand-ins of stubs/native and lays out the program folder.
set -euo pipefail
cd "$(dirname "$0")"
need=()
for p in mono-complete mariadb-server xvfb xauth gcc make libssl-dev libsqlite3-0; do
  dpkg -s "$p" >/dev/null 2>&1 || need+=("$p")
done
if ((${#need[@]})); then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y "${need[@]}"
fi
dotnet build Backend.slnx -nologo -v q
make -s -C stubs/native OUT="$PWD/out"
# The program runs through a copy of the Mono runtime named after it, so that its main module,
# and with it NoName.ApplicationPath, is out/ (see README).
mono=$(readlink -f "$(command -v mono)")
cp -f "$mono" out/Unimass
cp -f "$mono" out/testhost
cp -f "$mono" out/UpdateServer
# VipDevice loads the card writer's driver under its own name.
cp -f out/Elvatix.dev-EYE-U010.dll out/Elvatix.dev-HCE302H.dll
cp -f out/Elvatix.dev-EYE-U010.dll.config out/Elvatix.dev-HCE302H.dll.config
