#!/usr/bin/env bash
# Builds the three libraries, the stand-ins, the tests and the example.
#   bash build.sh          build only
#   bash build.sh test     build, then run every test (under Xvfb, on a Japanese-language stand-in device)
#   bash build.sh example  build, then run the example
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build MobileDevices.slnx -nologo -v q -clp:NoSummary
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
case "${1:-}" in
  test)
    # One runner process per test assembly: each loads the device stand-in beside it.
    log=$(mktemp)
    status=0
    for tests in Utils.Tests/bin/Debug/net48/Microsoft.MobileDevices.Utils.Tests.dll \
                 MobileDevices.Tests/bin/Debug/net48/Microsoft.MobileDevices.Tests.dll; do
      LANG=ja_JP.UTF-8 xvfb-run -a mono "$runner" "tests/$tests" -noshadow 2>&1 | tee -a "$log" || status=$?
    done
    awk -F'[:,] *' '/Total: [0-9]+, Errors/ { passed += $2 - $4 - $6 - $8; failed += $4 + $6; skipped += $8 }
         END { printf "%d passed, %d failed, %d skipped\n", passed, failed, skipped }' "$log"
    rm -f "$log"
    exit $status
    ;;
  example)
    mono examples/bin/Debug/net48/Example.exe
    ;;
esac
