#!/usr/bin/env bash
# Builds the library, its stand-ins and tests, and runs every test under Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet test tests/Pelratec.BasisTransport.Tests
