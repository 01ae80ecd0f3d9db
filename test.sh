#!/usr/bin/env bash
# Builds the library, its stand-ins and tests, and runs every test under Mono. The pty preload
# (stubs/ptyfix) is given to the test host alone, the process that runs cProtocol.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p stubs/ptyfix/bin
gcc -shared -fPIC -O2 -o stubs/ptyfix/bin/ptyfix.so stubs/ptyfix/ptyfix.c -ldl
dotnet test tests/Pelratec.BasisTransport.Tests -- \
    "RunConfiguration.EnvironmentVariables.LD_PRELOAD=$PWD/stubs/ptyfix/bin/ptyfix.so"
