#!/usr/bin/env bash
# Build and test:  ./build.sh test
# Start the CAD host stand-in with the plug-in:  ./build.sh start [--imperial]  (xvfb-run -a where there is no display)
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all

build() {
  dotnet build Dalretro.sln -c Release
}

case "${1:-test}" in
  test)
    build
    packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
    runner=$(ls "$packages"xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
    log=$(mktemp)
    status=0
    mono "$runner" tests/Belretec.Dalretro.Tests/bin/Release/net48/Belretec.Dalretro.Tests.dll -parallel none 2>&1 | tee "$log" || status=$?
    # The runner's summary as the plain closing line: "N passed, N failed".
    sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$log" |
      awk '{ print $1 - $2 - $3 - $4 " passed, " $2 + $3 " failed, " $4 " skipped" }'
    rm -f "$log"
    exit $status
    ;;
  start)
    shift
    host=stubs/AcadHost/bin/Release/net48/AcadHost.exe
    plugin=001_BelretecDalretroAutoCADPlugin/bin/Release/net48/Belretec.Dalretro.AutoCADPlugin.dll
    [ -f "$host" ] && [ -f "$plugin" ] || build >&2
    export PROGRAMDATA="${PROGRAMDATA:-$PWD/.programdata}"
    data="$PROGRAMDATA/Autodesk/C3D-GeoTechModeler-2026"
    mkdir -p "$data"
    cp -rn 001_BelretecDalretroAutoCADPlugin/ProgramData/. "$data/" || true
    [ -f "$data/Database/GeotechnicalModeler.db" ] || sqlite3 "$data/Database/GeotechnicalModeler.db" < "$data/Database/GeotechnicalModeler.sql"
    exec mono "$host" "$@" "$plugin"
    ;;
  *)
    echo "usage: $0 test | start [--imperial]" >&2
    exit 2
    ;;
esac
