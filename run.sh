#!/usr/bin/env bash
# Runs a program of bin/ by name, from bin/ (so files beside the program and COM port links there
# are found): ./run.sh Counter8084W, ./run.sh SharedMemory, ...
set -euo pipefail
cd "$(dirname "$0")/bin"
name=$1; shift
export MONO_IOMAP=all
# serial ports on a pty (stubs/native/ptyshim.c)
export LD_PRELOAD=$PWD/libptyshim.so
exec mono --debug "$name.exe" "$@"
