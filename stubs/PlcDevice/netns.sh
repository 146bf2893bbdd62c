#!/bin/sh
# Stand-in for the PLC's network: a network namespace "plcdev" joined to this machine by a veth
# pair (host 10.77.0.1/24, device 10.77.0.2/24; nothing leaves the machine), so the PLC stand-in
# can own UDP port 25425 there while the app binds it here. Run as root.
#   netns.sh up | start [device options] | down
set -e
NS=plcdev
HERE=$(cd "$(dirname "$0")" && pwd)
DLL=${PLCDEVICE_DLL:-$HERE/bin/Debug/net10.0/PlcDevice.dll}
PID=/run/plcdev.pid
LOG=${PLCDEVICE_LOG:-/tmp/plcdev.log}

case "$1" in
up)
	ip netns add $NS
	ip link add plcdev0 type veth peer name plcdev1
	ip link set plcdev1 netns $NS
	ip addr add 10.77.0.1/24 broadcast 10.77.0.255 dev plcdev0
	ip link set plcdev0 up
	ip netns exec $NS ip addr add 10.77.0.2/24 broadcast 10.77.0.255 dev plcdev1
	ip netns exec $NS ip link set plcdev1 up
	ip netns exec $NS ip link set lo up
	;;
start)
	shift
	[ -f "$DLL" ] || dotnet build "$HERE/PlcDevice.csproj" >/dev/null
	ip netns exec $NS dotnet "$DLL" --bind 10.77.0.2 "$@" </dev/null >"$LOG" 2>&1 &
	echo $! >$PID
	for i in $(seq 1 100); do
		grep -q listening "$LOG" && exit 0
		sleep 0.2
	done
	cat "$LOG" >&2
	exit 1
	;;
down)
	[ -f $PID ] && kill "$(cat $PID)" 2>/dev/null || true
	rm -f $PID
	ip link del plcdev0 2>/dev/null || true
	ip netns del $NS 2>/dev/null || true
	;;
*)
	echo "usage: $0 up | start [--udp PORT --ble PORT --sample DIR] | down" >&2
	exit 2
	;;
esac
