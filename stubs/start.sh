#!/bin/sh
# Starts SantaKey as built by `dotnet build src`, under Mono, with the stand-ins of stubs/: the
# simulated scanner is plugged in, the WMI stand-in reads pnp-devices.txt, and where no display is
# set, Xvfb (:99) with trayer's notification area is started. Typed keys show on standard output.
cd "$(dirname "$0")/.."
stubs/scanner.sh plug
export WMI_PNP_DEVICES="$PWD/stubs/pnp-devices.txt"
if [ -z "$DISPLAY" ]; then
    export DISPLAY=:99
    Xvfb :99 -screen 0 1280x800x24 >/dev/null 2>&1 &
    sleep 1
    trayer --edge top --align right --widthtype request --height 32 >/dev/null 2>&1 &
    sleep 1
fi
exec mono src/bin/Debug/net48/SantaKey.exe
