#!/usr/bin/env bash
# Starts the stand-in recorder (stubs/MR9270S) on a record file and joins it to a pseudo-terminal
# that the program opens as its serial port; builds what is missing first. Prints the port's path
# and stays in the foreground until stopped (Ctrl-C or kill), then stops both.
# Usage: stubs/start-device.sh [--v2] [--port N] [--start "yyyy-MM-dd HH:mm:ss"] [--interval T] [--dip A,B] record.csv
set -e
here=$(cd "$(dirname "$0")" && pwd)
run=$here/run
exe=$here/MR9270S/bin/Debug/net48/MR9270S.exe
mkdir -p "$run"
[ -f "$exe" ] || dotnet build "$here/MR9270S" -v q -nologo >&2
[ -f "$run/pty-modem-lines.so" ] || gcc -shared -fPIC -o "$run/pty-modem-lines.so" "$here/pty-modem-lines.c" -ldl
port=5020
args=("$@")
for ((i = 0; i < ${#args[@]}; i++)); do
  [ "${args[i]}" = --port ] && port=${args[i+1]}
done
tty=$run/ttyMR9270S
mono "$exe" "$@" >&2 &
device=$!
# socat ends when the program closes the port; it is started again so the path stays open.
(while kill -0 $device 2>/dev/null; do
   socat pty,raw,echo=0,link="$tty" tcp:127.0.0.1:"$port",retry=50,interval=0.2 || sleep 0.2
 done) &
line=$!
trap 'kill $line $device 2>/dev/null; wait 2>/dev/null' EXIT INT TERM
for _ in $(seq 100); do [ -e "$tty" ] && break; sleep 0.1; done
[ -e "$tty" ] || { echo "start-device: no serial line at $tty" >&2; exit 1; }
echo "$tty"
wait $device
