#!/usr/bin/env bash
# The start: builds what it needs, starts the GameServer stand-in on 127.0.0.1, runs the client in the Player
# stand-in until it quits or reaches its frame limit, then stops the server.
#   ./start.sh [Player arguments...]       e.g. ./start.sh --frames 600 --project Delta
#   ./start.sh -batchmode -m=1 -n=3 -ip=127.0.0.1 -p=5000     (the DummyTest load-test client)
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
export DELTA_MASTER_KEY=${DELTA_MASTER_KEY:-delta-master-key}
export DELTA_SERVER=${DELTA_SERVER:-127.0.0.1:8080/}
export DELTA_VOICE_SERVER=${DELTA_VOICE_SERVER:-127.0.0.1}
export DELTA_TRANSLATE_SERVER=${DELTA_TRANSLATE_SERVER:-http://127.0.0.1:8090}
export DELTA_SPEECH_SERVER=${DELTA_SPEECH_SERVER:-http://127.0.0.1:8090}
export DELTA_NETWORK_TEST_SERVER=${DELTA_NETWORK_TEST_SERVER:-http://127.0.0.1:8080}
# The avatar platform's stand-ins run in the GameServer stand-in under /avatar-platform/; its platform issues the API key.
export AVATAR_PLATFORM_HOST=${AVATAR_PLATFORM_HOST:-http://127.0.0.1:8080/avatar-platform/hub}
export VRC_PLATFORM_URL_ROOT=${VRC_PLATFORM_URL_ROOT:-"http://127.0.0.1:8080/avatar-platform/vrc/{1}/{2}/{3}/"}
export VRC_SOCIAL_URL_ROOT=${VRC_SOCIAL_URL_ROOT:-"http://127.0.0.1:8080/avatar-platform/vrc/{1}/{2}/{3}/"}
export AVATAR_PLATFORM_ISSUED_KEYS=${AVATAR_PLATFORM_ISSUED_KEYS:-stand-in-platform-key}
export VRC_PLATFORM_API_KEY=${VRC_PLATFORM_API_KEY:-${AVATAR_PLATFORM_ISSUED_KEYS%%,*}}
export UNITY_STANDIN_DATA=${UNITY_STANDIN_DATA:-$ROOT/run/data}
export UNITY_STANDIN_RESOURCES=${UNITY_STANDIN_RESOURCES:-$ROOT/Delta/Resources}

dotnet build stubs/MasterDataBuilder/MasterDataBuilder.csproj -v q -nologo -clp:ErrorsOnly
dotnet build stubs/GameServer/GameServer.csproj -v q -nologo -clp:ErrorsOnly
dotnet build stubs/Player/Player.csproj -v q -nologo -clp:ErrorsOnly
mkdir -p run "$UNITY_STANDIN_DATA/Data/StreamingAssets"
cp -r Delta/StreamingAssets/db "$UNITY_STANDIN_DATA/Data/StreamingAssets/"
cp -r Delta/StreamingAssets/Windows "$UNITY_STANDIN_DATA/Data/StreamingAssets/"

mono stubs/GameServer/bin/Debug/net48/GameServer.exe --ignore-stdin --seconds 300 --data Delta/StreamingAssets/db --accounts "$ROOT/run/accounts.json" > "$ROOT/run/gameserver.log" 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null || true' EXIT
sleep 2
PLAYER=$(ls stubs/Player/bin/Debug/net48/linux-*/Player.exe | head -1)
mono --debug "$PLAYER" "$@"
echo "--- GameServer log (run/gameserver.log) ---"
cat "$ROOT/run/gameserver.log"
