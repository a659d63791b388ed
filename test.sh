#!/usr/bin/env bash
# Installs what is missing, builds everything and runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"

packages="mono-devel libgdiplus xvfb xauth ca-certificates-mono imagemagick libsqlcipher0 openssl"
missing=""
for p in $packages; do
  dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

dotnet build UploadVisitor.slnx -c Release -nologo -v q

# The stand-in servers, with the shop's data and the tests' own cases, no queued tasks.
eval "$(stubs/start.sh stubs/data/shop.json tests/data)"
trap 'stubs/start.sh stop' EXIT

# The runner is copied beside the tests and runs them in its own AppDomain: under Mono unloading
# a test AppDomain aborts the threads the program leaves running (task loop, UI thread) and can hang.
runner=tests/bin/Release/net48/xunit.console.exe
set +e
xvfb-run -a mono "$runner" tests/bin/Release/net48/Tests.dll -noshadow -appdomains denied | tee /tmp/uploadvisitor-tests.log
rc=${PIPESTATUS[0]}
set -e
# The plain closing line: passed and failed counts from the runner's summary.
summary=$(grep -E 'Total: [0-9]+' /tmp/uploadvisitor-tests.log | tail -n 1)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$summary")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$summary")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$summary")
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
exit "$rc"
