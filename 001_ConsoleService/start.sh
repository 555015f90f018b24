#!/bin/sh
# Starts ConsoleService here under Mono's mono-service, from a run folder (default: ./run at the repository root).
# The run folder stands for the console's install: D:/Platinum/settings.xml (from 001_ConsoleService/settings.xml),
# D:/Platinum/UPS.bat and ShutDown on the PATH (the stand-ins of stubs/), D:/Platinum/PlatinumLogs for the daily log.
# Usage: 001_ConsoleService/start.sh [run folder] [--no-daemon]
here=$(cd "$(dirname "$0")" && pwd)
run=${1:-$here/../run}
mkdir -p "$run/D:/Platinum/PlatinumLogs"
run=$(cd "$run" && pwd)
[ -f "$run/D:/Platinum/settings.xml" ] || cp "$here/settings.xml" "$run/D:/Platinum/settings.xml"
cp "$here/../stubs/UPS.bat" "$run/D:/Platinum/UPS.bat"
export PATH="$here/../stubs:$PATH" MONO_IOMAP=all
cd "$run" && exec mono-service $2 -l:"$run/ConsoleService.lock" -d:"$run" "$here/bin/Debug/net48/ConsoleService.exe"
