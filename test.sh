#!/usr/bin/env bash
# Builds everything and runs all tests on a clean checkout: installs what is missing, starts the
# loopback servers the tests need, runs the tests under Xvfb, and stops the servers again.
set -eu
cd "$(dirname "$0")"

packages="mono-devel libmono-system-windows-forms4.0-cil ca-certificates-mono xvfb openssl python3-pyftpdlib python3-openssl openssh-server"
missing=""
for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
  sudo=""; [ "$(id -u)" -eq 0 ] || sudo="sudo"
  $sudo apt-get update
  $sudo env DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

export MONO_IOMAP=all
# The tests write into the registry that Mono keeps in files: a folder of their own, not the machine's.
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$(mktemp -d)}"
dotnet build Lorronex.Vs.Php.slnx

# The loopback servers (FTP, FTPS, SFTP) for the RemoteServices tests, stopped again on exit.
trap 'bash tests/servers/stop.sh' EXIT
eval "$(bash tests/servers/start.sh)"
xvfb-run -a dotnet test Lorronex.Vs.Php.slnx --no-build
