#!/bin/bash
# Installs (if missing) and starts Debian's rabbitmq-server on 127.0.0.1:5672 for the tests and
# the web program, then waits until the broker answers. Safe to call when a broker already runs
# there (started by this script or by the package's own service).
set -e
amqp_open() { (exec 3<>/dev/tcp/127.0.0.1/5672) 2>/dev/null; }
if ! command -v rabbitmq-server >/dev/null 2>&1; then
    apt-get install -y rabbitmq-server >/dev/null
fi
if amqp_open; then
    echo "rabbitmq: already up on 127.0.0.1:5672"
    exit 0
fi
export RABBITMQ_NODENAME=rabbit@localhost
export RABBITMQ_NODE_IP_ADDRESS=127.0.0.1
export ERL_EPMD_ADDRESS=127.0.0.1
export RABBITMQ_SERVER_ADDITIONAL_ERL_ARGS="-kernel inet_dist_use_interface {127,0,0,1}"
# The Debian wrapper runs the node as the rabbitmq user; -detached returns at once.
rabbitmq-server -detached
for i in $(seq 1 90); do
    if amqp_open && rabbitmqctl -q await_startup >/dev/null 2>&1; then
        echo "rabbitmq: up on 127.0.0.1:5672"
        exit 0
    fi
    sleep 1
done
echo "rabbitmq: did not start" >&2
tail -n 30 /var/log/rabbitmq/*.log 2>/dev/null >&2 || true
exit 1
