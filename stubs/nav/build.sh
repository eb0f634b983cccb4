# Stand-in for the project's native navigation library "nav": builds nav.c into libnav.so (usage: sh build.sh [out-dir], default stubs/nav/out).
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=${1:-$here/out}
mkdir -p "$out"
${CC:-cc} -O2 -fPIC -shared -Wall -o "$out/libnav.so" "$here/nav.c" -lm -lpthread
