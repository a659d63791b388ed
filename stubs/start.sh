#!/usr/bin/env bash
# Starts the stand-in server (stubs/StubServer): one HTTP proxy on 127.0.0.1 that answers for every
# outside host the program names, https ones through a local CA that Mono is told to trust.
# Usage: eval "$(stubs/start.sh [data files or folders...])"   (default data: stubs/data)
#        stubs/start.sh stop
# Prints the environment a run needs. Log: stubs/.state/stub.log. Port: STUB_PORT (18080).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
port=${STUB_PORT:-18080}
state=$here/.state
mkdir -p "$state"
if [ -f "$state/stub.pid" ]; then
  kill "$(cat "$state/stub.pid")" 2>/dev/null || true
  rm -f "$state/stub.pid"
fi
[ "${1:-}" != stop ] || exit 0
data=("$@")
[ ${#data[@]} -gt 0 ] || data=("$here/data")

# The CA is made once, with a subject of its own so that Mono's store keeps it beside those of
# other checkouts, and added to Mono's trust for this HOME; the host certificate names every https
# host of the code and of the data.
if [ ! -f "$state/ca.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -keyout "$state/ca.key" -out "$state/ca.crt" -days 3650 -subj "/CN=UploadVisitor stand-in CA $(date +%s%N)" 2>/dev/null
fi
cert-sync --user "$state/ca.crt" >/dev/null
hosts=$( (echo api.jd.com ai.m.taobao.com img.alicdn.com img10.360buyimg.com pc.toolvendor.example
  grep -rhoE '//[A-Za-z0-9-]+(\.[A-Za-z0-9-]+)+' "${data[@]}" | cut -c3-) | tr ' ' '\n' | sort -u)
san=$(printf 'DNS:%s,' $hosts)
openssl req -newkey rsa:2048 -nodes -keyout "$state/host.key" -out "$state/host.csr" -subj "/CN=stand-in" 2>/dev/null
printf 'subjectAltName=%s\nbasicConstraints=CA:FALSE\nextendedKeyUsage=serverAuth\n' "${san%,}" > "$state/host.ext"
openssl x509 -req -in "$state/host.csr" -CA "$state/ca.crt" -CAkey "$state/ca.key" -CAcreateserial \
  -out "$state/host.crt" -days 825 -extfile "$state/host.ext" 2>/dev/null
openssl pkcs12 -export -out "$state/host.pfx" -inkey "$state/host.key" -in "$state/host.crt" -passout pass:stub -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1

exe=$here/StubServer/bin/Release/net48/StubServer.exe
[ -f "$exe" ] || dotnet build "$here/StubServer" -c Release -nologo -v q >&2
nohup mono "$exe" "$port" "$state/host.pfx" "${data[@]}" > "$state/stub.log" 2>&1 &
echo $! > "$state/stub.pid"
for _ in $(seq 50); do
  (exec 3<>/dev/tcp/127.0.0.1/"$port") 2>/dev/null && break
  sleep 0.2
done
echo "export http_proxy=http://127.0.0.1:$port https_proxy=http://127.0.0.1:$port"
