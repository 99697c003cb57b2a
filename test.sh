#!/usr/bin/env bash
# Builds, then runs every test project under tests/ with the xunit console runner under mono
# (inside xvfb-run, since some tests show forms). The last line is "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
./build.sh || exit 1
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
export MONO_IOMAP=all
# serial ports on a pty (stubs/native/ptyshim.c)
export LD_PRELOAD=$PWD/bin/libptyshim.so

# The private MariaDB server of the DatabaseReport tests.
db=$(mktemp -d)
trap 'kill $(cat "$db/pid" 2>/dev/null) 2>/dev/null; rm -rf "$db"' EXIT
bash tests/DatabaseReport.Tests/mariadb.sh "$db" || exit 1
log=$(mktemp)
# one runner a test assembly: several in one runner crash mono
for proj in tests/*/*.Tests.csproj; do
  xvfb-run -a -s "-screen 0 1280x1024x24" mono --debug "$runner" "bin/$(basename "${proj%.csproj}").dll" \
    -noshadow -parallel none 2>&1 | tee -a "$log"
done
awk '/Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+/ {
       gsub(",", ""); for (i = 1; i < NF; i++) { if ($i == "Total:") t += $(i+1); if ($i == "Errors:") e += $(i+1); if ($i == "Failed:") f += $(i+1); if ($i == "Skipped:") s += $(i+1) } }
     END { printf "%d passed, %d failed\n", t - f - e - s, f + e; exit (f + e > 0 || t == 0) }' "$log"
status=$?
rm -f "$log"
exit $status
