#!/bin/bash
# Installs (if missing) and starts Debian's rabbitmq-server on 127.0.0.1:5672 for the tests and
# the web program, then waits until the broker answers. Safe to call when it already runs.
set -e
if ! command -v rabbitmq-server >/dev/null 2>&1; then
    apt-get install -y rabbitmq-server >/dev/null
fi
export RABBITMQ_NODENAME=rabbit@localhost
export RABBITMQ_NODE_IP_ADDRESS=127.0.0.1
export ERL_EPMD_ADDRESS=127.0.0.1
export RABBITMQ_SERVER_ADDITIONAL_ERL_ARGS="-kernel inet_dist_use_interface {127,0,0,1}"
if ! rabbitmqctl -q status >/dev/null 2>&1; then
    # The Debian wrapper runs the node as the rabbitmq user; -detached returns at once.
    rabbitmq-server -detached
fi
for i in $(seq 1 90); do
    if rabbitmqctl -q await_startup >/dev/null 2>&1; then
        echo "rabbitmq: up on 127.0.0.1:5672"
        exit 0
    fi
    sleep 1
done
echo "rabbitmq: did not start" >&2
tail -n 30 /var/log/rabbitmq/*.log 2>/dev/null >&2 || true
exit 1
