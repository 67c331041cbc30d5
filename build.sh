#!/usr/bin/env bash
# Build and test:  ./build.sh test
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all

build() {
  dotnet build Dalretro.sln -c Release
}

case "${1:-test}" in
  test)
    build
    runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
    log=$(mktemp)
    status=0
    mono "$runner" tests/Belretec.Dalretro.Tests/bin/Release/net48/Belretec.Dalretro.Tests.dll -parallel none 2>&1 | tee "$log" || status=$?
    # The runner's summary as the plain closing line: "N passed, N failed".
    sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$log" |
      awk '{ print $1 - $2 - $3 - $4 " passed, " $2 + $3 " failed, " $4 " skipped" }'
    rm -f "$log"
    exit $status
    ;;
  *)
    echo "usage: $0 test" >&2
    exit 2
    ;;
esac
