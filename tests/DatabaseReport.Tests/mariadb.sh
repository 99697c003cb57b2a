#!/usr/bin/env bash
# Starts a private MariaDB server on 127.0.0.1:3307 with its data in the folder given (created if
# missing), and fills it with the tables of schema.sql beside this script; the user "report" with
# the password "report-pass" may read them. Stop it with: kill $(cat FOLDER/pid)
set -euo pipefail
db=$1
mkdir -p "$db"
[ -d "$db/data" ] || mariadb-install-db --no-defaults --datadir="$db/data" --user=root >"$db/install.log" 2>&1
mariadbd --no-defaults --datadir="$db/data" --socket="$db/sock" --port=3307 --bind-address=127.0.0.1 \
  --user=root --pid-file="$db/pid" >"$db/server.log" 2>&1 &
for _ in $(seq 100); do [ -S "$db/sock" ] && break; sleep 0.2; done
mariadb --no-defaults -S "$db/sock" -uroot < "$(dirname "$0")/schema.sql"
