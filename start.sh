#!/usr/bin/env bash
# Starts UploadVisitor with the stand-ins from stubs/ in place of the outside servers; builds first
# if needed, and runs under Xvfb where there is no display. Arguments: data for the stand-in server
# (default stubs/data). The packages are those of ./test.sh.
set -euo pipefail
cd "$(dirname "$0")"
exe=002_GALRALIX/src/bin/Release/net48/UploadVisitor.exe
if [ ! -f "$exe" ] || [ ! -f stubs/StubServer/bin/Release/net48/StubServer.exe ]; then
  dotnet build UploadVisitor.slnx -c Release -nologo -v q
fi
eval "$(stubs/start.sh "$@")"
trap 'stubs/start.sh stop' EXIT
if [ -n "${DISPLAY:-}" ]; then
  mono "$exe"
else
  xvfb-run -a mono "$exe"
fi
