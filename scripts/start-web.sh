#!/usr/bin/env bash
# Builds the program, fills web/bin/ and serves web/ with fastcgi-mono-server4 behind nginx on 127.0.0.1.
# Prints the address. scripts/stop-web.sh stops what it started (process ids in .run/).
set -e
cd "$(dirname "$0")/.."
root=$(pwd)
port=${PORT:-8080}
fcgi=${FCGI_PORT:-9000}
run=$root/.run
art=${ArtifactsPath:-$root/artifacts}
mkdir -p "$run" web/bin web/App_Data
[ "${NO_BUILD:-}" = 1 ] || dotnet build Back.sln -nologo -v:q -p:ArtifactsPath="$art" >"$run/build.log" 2>&1 || { tail -30 "$run/build.log"; exit 1; }
for d in "$art"/bin/*/debug; do
  case "$d" in */Back.Tests/*|*Example/*) continue;; esac
  cp -f "$d"/*.dll web/bin/ 2>/dev/null || true
done
"$root/scripts/stop-web.sh" >/dev/null 2>&1 || true
export MONO_IOMAP=all
nohup fastcgi-mono-server4 /applications=/:"$root/web" /socket=tcp:127.0.0.1:$fcgi /printlog=false >"$run/fastcgi.log" 2>&1 &
echo $! >"$run/fastcgi.pid"
sed -e "s#@PORT@#$port#g" -e "s#@FCGI@#$fcgi#g" -e "s#@RUN@#$run#g" -e "s#@ROOT@#$root/web#g" scripts/nginx.conf >"$run/nginx.conf"
nginx -c "$run/nginx.conf" -p "$run"
for i in $(seq 1 60); do
  code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$port/" || true)
  case "$code" in 000|502|504) sleep 1;; *) break;; esac
done
echo "http://127.0.0.1:$port/"
