#!/usr/bin/env bash
# Stand-in for the type II tester, a device these machines lack. It makes the port entry
# PORTS/"Gadget Serial (COM5)" with socat (a pseudo-terminal pair) and answers on the far side
# as the program expects, until it is stopped. A file sent with "lrz" lands in STORAGE/upgrade.tgz.
# Usage: stubs/serial-tester.sh PORTS STORAGE [INFO]   (INFO: the tester's identity, "name = value" lines)
set -eu

if [ "${1:-}" = "--serve" ]; then
    prompt=':/mnt/nanda> '
    state=power
    while IFS= read -r line; do
        line=${line%$'\r'}
        if [ "$state" = power ]; then
            case "$line" in
                exit) ;;
                "login IdealLantekII") echo "successful login" ;;
                info) echo "Information"; grep -v '^#' "$TESTER_INFO" ;;
                shell) state=shell; printf '%s' "$prompt" ;;
                *) echo "Huh?" ;;
            esac
        else
            case "$line" in
                "sleep 2;reboot") state=power ;;
                lrz*)
                    rm -f "$TESTER_STORAGE/upgrade.tgz"
                    stty raw -echo
                    # rx flushes the tty as it exits, which can drop its last ACK on a pty: send it again.
                    if (cd "$TESTER_STORAGE" && rx -c upgrade.tgz) 2>/dev/null; then printf '\006'; fi
                    stty sane -echo icrnl
                    printf '%s' "$prompt" ;;
                *) printf '%s' "$prompt" ;;
            esac
        fi
    done
    exit 0
fi

here=$(cd "$(dirname "$0")" && pwd)
ports=$1
export TESTER_STORAGE=$2 TESTER_INFO=${3:-$here/serial-tester.info}
mkdir -p "$TESTER_STORAGE" "$ports"
port="$ports/Gadget Serial (COM5)"
socat pty,raw,echo=0,link="$port" EXEC:"bash $here/serial-tester.sh --serve",pty,echo=0,icrnl &
socat=$!
trap 'kill $socat 2>/dev/null' EXIT
trap 'exit 0' TERM INT
while [ ! -e "$port" ]; do sleep 0.1; done
# Held open so that the tty stays when the program closes it (socat ends at the last close).
exec 3<>"$port"
wait $socat
