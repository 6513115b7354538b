#!/usr/bin/env bash
# Builds if needed, then starts the back-end program in console mode (type EXIT to stop).
set -euo pipefail
cd "$(dirname "$0")"
[ -x out/Unimass ] && [ -f out/Unimass.exe ] || ./build.sh
cd out
# VipDevice loads the card driver by a backslash path (MONO_IOMAP finds the file), under which
# Mono neither reads the driver's .config nor looks in out/ for libmwcyurf32.so: the dynamic
# loader finds it here.
export LD_LIBRARY_PATH="$PWD${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then exec ./Unimass Unimass.exe "$@"; fi
exec xvfb-run -a ./Unimass Unimass.exe "$@"
