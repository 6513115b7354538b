#!/usr/bin/env bash
# Builds if needed, then starts the back-end program in console mode (type EXIT to stop).
set -euo pipefail
cd "$(dirname "$0")"
[ -x out/Unimass ] && [ -f out/Unimass.exe ] || ./build.sh
cd out
export MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then exec ./Unimass Unimass.exe "$@"; fi
exec xvfb-run -a ./Unimass Unimass.exe "$@"
