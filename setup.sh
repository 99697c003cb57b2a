#!/usr/bin/env bash
# Installs, as root, what the build, the tests and the programs need from Debian's packages.
# Safe to run twice. (The .NET SDK that builds the projects comes with the machine.)
set -euo pipefail
packages=(mono-complete xvfb xauth socat gcc mariadb-server)
missing=()
for p in "${packages[@]}"; do
  dpkg -s "$p" >/dev/null 2>&1 || missing+=("$p")
done
if ((${#missing[@]})); then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
fi
