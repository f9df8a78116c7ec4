#!/usr/bin/env bash
# Starts LanvaTix on this machine: the back-office server replacement (127.0.0.1:4096) and the
# label web-service replacement (127.0.0.1:4097) in the background, then the phone, which reads
# its commands from standard input. The servers stop when the phone quits.
# Usage: ./start.sh [--printer NAME] [--printer-file PATH] [< commands]
set -e
cd "$(dirname "$0")"
dotnet build LanvaTix.slnx -v q -nologo -clp:NoSummary >/dev/null
out=bin/start
mkdir -p "$out"
sleep infinity | dotnet stubs/BackOffice/bin/Debug/net10.0/BackOffice.dll 4096 >"$out/backoffice.log" 2>&1 &
sleep infinity | dotnet stubs/PricerServer/bin/Debug/net10.0/PricerServer.dll 4097 >"$out/pricer.log" 2>&1 &
trap 'pkill -P $$ sleep 2>/dev/null || true' EXIT
until grep -q CPIPWITHPORT "$out/backoffice.log" 2>/dev/null; do
  if grep -q "Unhandled exception" "$out/backoffice.log" 2>/dev/null; then cat "$out/backoffice.log" >&2; exit 1; fi
  sleep 0.2
done
echo "Back office: $(grep CPIPWITHPORT "$out/backoffice.log")"
dotnet stubs/AndroidHost/bin/Debug/net10.0/AndroidHost.dll "$@"
