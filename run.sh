#!/usr/bin/env bash
# Builds everything, starts the payment host and card reader stand-ins, then
#   ./run.sh test                              runs the tests
#   ./run.sh example <window> <request message> runs the example
# What the customer does (see README): TALVEREL_CARD ("chip 4518000012345678"), TALVEREL_PIN,
# TALVEREL_ACCOUNT. Under Xvfb when there is no display.
set -euo pipefail
cd "$(dirname "$0")"
case "${1:-}" in
  test) project=tests/TalveRel.Tests.csproj ;;
  example) project=example/Example.csproj ;;
  *) echo "usage: ./run.sh test | ./run.sh example <CreditCard|CashCard|DCC|UnionPay> <request message>" >&2
     exit 2 ;;
esac
export TALVEREL_RUN=/tmp/talverel TALVEREL_HOST_PORT=9100
mkdir -p stubs/lib "$TALVEREL_RUN"
gcc -shared -fPIC -o stubs/lib/libGdi32.so stubs/gdi32.c -l:libgdiplus.so.0
gcc -shared -fPIC -o stubs/lib/libSvkPos.so stubs/svkpos.c
gcc -shared -fPIC -o stubs/lib/libptyioctl.so stubs/ptyioctl.c -ldl
dotnet build -nologo -v q "$project"

echo "${TALVEREL_CARD:-chip 4518000012345678}" > "$TALVEREL_RUN/card"
echo "${TALVEREL_PIN:-}" > "$TALVEREL_RUN/pin"
echo "${TALVEREL_ACCOUNT:-1}" > "$TALVEREL_RUN/account"
rm -f "$TALVEREL_RUN/reader"
python3 stubs/host.py > "$TALVEREL_RUN/host.log" 2>&1 &
host=$!
python3 stubs/reader.py > "$TALVEREL_RUN/reader.log" 2>&1 &
reader=$!
trap 'kill $host $reader 2>/dev/null' EXIT
for _ in $(seq 50); do
  [ -e "$TALVEREL_RUN/reader" ] && grep -q host "$TALVEREL_RUN/host.log" && break
  sleep 0.2
done

run() {
  if [ -n "${DISPLAY:-}" ]; then "$@"; else xvfb-run -a "$@"; fi
}
export LD_LIBRARY_PATH=$PWD/stubs/lib
preload=$PWD/stubs/lib/libptyioctl.so
if [ "$1" = test ]; then
    runner=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48)
    run env LD_PRELOAD="$preload" mono "$runner/xunit.console.exe" tests/bin/Debug/net48/TalveRel.Tests.dll -noshadow
else
    shift
    run env LD_PRELOAD="$preload" mono example/bin/Debug/net48/Example.exe "$@"
fi
