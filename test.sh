#!/bin/sh
# Builds every part, then runs the tests under Mono with xunit's console runner. The SNMP tests
# talk to Debian's snmpd standing in for a printer (stubs/snmpd), started here on 127.0.0.1:16161.
set -e
cd "$(dirname "$0")"
dotnet build FleetManager.slnx -nologo -v quiet

state=$(mktemp -d)
PATH="$PATH:/usr/sbin" SNMP_PERSISTENT_DIR="$state" snmpd -C -c stubs/snmpd/snmpd.conf -Lf "$state/snmpd.log" \
    -p "$state/snmpd.pid" udp:127.0.0.1:16161 || true
stop_snmpd() {
    status=$?
    pid=$(cat "$state/snmpd.pid" 2>/dev/null) && kill "$pid" 2>/dev/null
    while [ -n "$pid" ] && kill -0 "$pid" 2>/dev/null; do sleep 0.1; done
    rm -rf "$state"
    exit $status
}
trap stop_snmpd EXIT

MONO_IOMAP=all mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/bin/Debug/net48/FleetManager.Tests.dll -noshadow "$@"
