#!/usr/bin/env bash
# Stops what scripts/start-web.sh started, by the process ids it wrote into .run/.
cd "$(dirname "$0")/../.run" 2>/dev/null || exit 0
for f in nginx.pid fastcgi.pid; do
  [ -f "$f" ] || continue
  pid=$(cat "$f"); rm -f "$f"
  kill "$pid" 2>/dev/null && echo "stopped $pid (${f%.pid})"
done
exit 0
