#!/bin/sh
# Simulated scanner: with Debian's socat, makes the serial ports /dev/ttyUSB0 (a CH340 scanner on
# the allowed list) and /dev/ttyUSB1 (a device not on the list), as the WMI stand-in's
# pnp-devices.txt describes them. What is written to /tmp/santakey/scannerN arrives on /dev/ttyUSBN:
#   printf 'ABC123\r' > /tmp/santakey/scanner0
# Usage: stubs/scanner.sh plug [N] | unplug [N]    (without N: both ports)
dir=/tmp/santakey
mkdir -p $dir
for n in ${2:-0 1}; do
    case "$1" in
    plug)
        [ -e /dev/ttyUSB$n ] && continue
        socat pty,raw,echo=0,link=/dev/ttyUSB$n pty,raw,echo=0,link=$dir/scanner$n &
        echo $! > $dir/socat$n.pid
        while [ ! -e $dir/scanner$n ]; do sleep 0.1; done
        ;;
    unplug)
        kill "$(cat $dir/socat$n.pid)"
        while [ -e /dev/ttyUSB$n ]; do sleep 0.1; done
        ;;
    esac
done
