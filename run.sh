#!/bin/bash
# Starts EltaRex against the calling-service stand-in (stubs/Welvotec):
#   ./run.sh PIN PASSWORD [-minimized]      e.g. ./run.sh 1234 secret (the seed account)
#   ./run.sh -autologin [-minimized]        with the pin and password stored by an earlier start
# Builds first when the program or the stand-in is missing or older than its sources.
# WELVOTEC_PORT names the stand-in's port (18100 by default).
set -e
cd "$(dirname "$0")"
ROOT=$(pwd)
PORT=${WELVOTEC_PORT:-18100}
OUT=bin/Debug/net48
STUB=stubs/Welvotec/bin/Debug/net48/Welvotec.exe

if [ ! -f $OUT/BelbeVo.exe ] || [ -n "$(find src Skins stubs/DirectSound stubs/SoundProxy stubs/Outlook stubs/win32 BelbeVo.csproj App.config -newer $OUT/BelbeVo.exe -not -path '*/bin/*' -not -path '*/obj/*' -print -quit 2>/dev/null)" ]; then
	dotnet build BelbeVo.csproj
fi
if [ ! -f $STUB ] || [ -n "$(find stubs/Welvotec -newer $STUB -not -path '*/bin/*' -not -path '*/obj/*' -print -quit)" ]; then
	dotnet build stubs/Welvotec/Welvotec.csproj
fi

# The stand-in answers the program's fixed service and update URLs through the proxy setting.
mono $STUB $PORT &
SERVER=$!
trap 'kill $SERVER' EXIT
for i in $(seq 50); do
	(exec 3<>/dev/tcp/127.0.0.1/$PORT) 2>/dev/null && break
	sleep 0.2
done

export http_proxy=http://127.0.0.1:$PORT/
# Windows paths (backslashes, any case) in the program's code
export MONO_IOMAP=all
# DownloadWorker saves the update package in the folder named by "temp"
export temp=$ROOT/bin/temp
mkdir -p "$temp"
# The DirectSound stand-in: capture from a raw 16-bit 8 kHz mono file (silence when unset),
# playback appended to one
export DIRECTSOUND_PLAYBACK_FILE=${DIRECTSOUND_PLAYBACK_FILE:-$temp/playback.raw}

cd $OUT
mono BelbeVo.exe "$@"
