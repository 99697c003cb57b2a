#!/usr/bin/env bash
# Builds every project of Embedded.sln and the native stand-ins into bin/.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p bin
for name in SharedMemoryCE6 SharedMemory sharedmemory; do
  gcc -shared -fPIC -O2 -Wall -o "bin/lib$name.so" stubs/native/sharedmemory.c
done
gcc -shared -fPIC -O2 -Wall -o bin/libptyshim.so stubs/native/ptyshim.c -ldl
for name in coredll WinPacSDK; do
  gcc -shared -fPIC -O2 -Wall -o "bin/lib$name.so" "stubs/native/$name.c"
done
dotnet build Embedded.sln -nologo -v q -clp:ErrorsOnly
