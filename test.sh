#!/usr/bin/env bash
# Builds everything, starts a private MariaDB on 127.0.0.1, and runs the xunit tests under Mono
# and Xvfb from the program folder out/ (through out/testhost, a copy of the Mono runtime).
set -euo pipefail
cd "$(dirname "$0")"
./build.sh
dotnet build tests/Tests.csproj -nologo -v q
db=$(mktemp -d /tmp/backend-db.XXXXXX)
port=${MARIADB_PORT:-33306}
cleanup() {
  [ -f "$db/pid" ] && kill "$(cat "$db/pid")" 2>/dev/null && sleep 1
  rm -rf "$db"
}
trap cleanup EXIT
mariadb-install-db --no-defaults --datadir="$db/data" --user=root --auth-root-authentication-method=normal >/dev/null
mariadbd --no-defaults --datadir="$db/data" --socket="$db/sock" --port="$port" --bind-address=127.0.0.1 \
  --user=root --pid-file="$db/pid" --secure-file-priv="" --skip-log-bin \
  --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci >"$db/err.log" 2>&1 &
for i in $(seq 60); do [ -S "$db/sock" ] && break; sleep 0.5; done
mariadb --no-defaults -S "$db/sock" -uroot -e "create database backend_test character set utf8mb4;
  create user 'backend'@'127.0.0.1' identified by 'backend'; grant all on *.* to 'backend'@'127.0.0.1';"
export BACKEND_MARIADB="127.0.0.1:$port"
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
cd out
# VipDevice loads the card driver by a backslash path (MONO_IOMAP finds the file), under which
# Mono neither reads the driver's .config nor looks in out/ for libmwcyurf32.so: the dynamic
# loader finds it here.
export LD_LIBRARY_PATH="$PWD${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
MONO_IOMAP=all xvfb-run -a ./testhost "$runner" Tests.dll -noshadow -parallel none "$@"
