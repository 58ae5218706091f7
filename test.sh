#!/usr/bin/env bash
# Builds the program, the stand-ins and the tests, then runs the tests under Mono.
set -e
cd "$(dirname "$0")"
dotnet build ConfigureMosaic.sln
mono tests/bin/Debug/net48/xunit.console.exe tests/bin/Debug/net48/ConfigureMosaic.Tests.dll -noappdomain -parallel none
