#!/bin/sh
# Stand-in for the dock's serial cable: a socat pseudo-terminal pair. Makes the link
# <dir>/COM<n> (the port that Port opens as "COM"+n, relative to the working directory)
# and <dir>/COM<n>.peer, the far end where the dock would be. Also builds ptyshim.so beside
# this script, which Mono needs in LD_PRELOAD to open a pty.
# Usage: comport.sh <dir> <n>   (runs socat in the background, prints its pid)
here=$(cd "$(dirname "$0")" && pwd)
[ -f "$here/ptyshim.so" ] || gcc -shared -fPIC -o "$here/ptyshim.so" "$here/ptyshim.c" -ldl || exit 1
dir=$1; n=$2
socat pty,raw,echo=0,link="$dir/COM$n" pty,raw,echo=0,link="$dir/COM$n.peer" >/dev/null 2>&1 &
pid=$!
for i in 1 2 3 4 5 6 7 8 9 10; do [ -e "$dir/COM$n" ] && [ -e "$dir/COM$n.peer" ] && break; sleep 0.2; done
echo $pid
