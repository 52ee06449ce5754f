#!/usr/bin/env bash
# Start: the setup, the build, the world manager and game log stand-ins (listening), then ZoneServer.exe under Mono.
# Type into a stand-in with e.g.: echo "NC_LOCAL_REGISTERZONE_ACK bool:1" > run/wm.in ; read what it got in run/wm.log
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/setup.sh
dotnet build ZoneServer.sln -nologo -v q
mkdir -p run
standin=stubs/StandIn/bin/Debug/net48/StandIn.exe
for name in wm:9111 gamelog:9112; do
    n=${name%%:*}
    [ -f run/$n.pid ] && kill "$(cat run/$n.pid)" 2>/dev/null || true
    rm -f run/$n.in && mkfifo run/$n.in
    # the fifo is held open read-write so the stand-in keeps reading between writes
    (exec 3<>run/$n.in; exec mono $standin listen ${name##*:} <&3 > run/$n.log 2>&1) &
    echo $! > run/$n.pid
done
cd src/bin/Debug/net48
export LD_LIBRARY_PATH="$PWD${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
exec mono ZoneServer.exe
