#!/usr/bin/env bash
# Builds every project of Project.sln and runs the xunit tests under Mono.
# Needs the .NET SDK and Mono from Debian's packages (installed here when missing).
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete
fi
export MONO_IOMAP=all
rm -f test-output.txt test-summary.txt
dotnet build Project.sln -c Release -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
set +e
mono "$runner" tests/bin/Release/net48/Tests.dll -noappdomain -noshadow | tee test-output.txt
status=${PIPESTATUS[0]}
set -e
sed -n 's/.*Total: *\([0-9]*\), Errors: *[0-9]*, Failed: *\([0-9]*\), Skipped: *\([0-9]*\).*/\1 \2 \3/p' test-output.txt | tail -1 |
    awk '{ print $1 - $2 - $3 " passed, " $2 " failed, " $3 " skipped" }' > test-summary.txt
cat test-summary.txt
exit $status
