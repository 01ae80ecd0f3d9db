#!/usr/bin/env bash
# Builds the library, its stand-ins and tests, and runs every test under Mono. The test host
# alone gets the pty preload (stubs/ptyfix), since it runs cProtocol, and a temporary HOME for
# Mono's registry; xvfb-run gives it a display for the dialog.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p stubs/ptyfix/bin
gcc -shared -fPIC -O2 -o stubs/ptyfix/bin/ptyfix.so stubs/ptyfix/ptyfix.c -ldl
home=$(mktemp -d)
trap 'rm -rf "$home"' EXIT
xvfb-run -a dotnet test tests/Pelratec.BasisTransport.Tests -- \
    "RunConfiguration.EnvironmentVariables.LD_PRELOAD=$PWD/stubs/ptyfix/bin/ptyfix.so" \
    "RunConfiguration.EnvironmentVariables.HOME=$home"
