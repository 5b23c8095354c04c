#!/usr/bin/env bash
# Builds if needed and starts the editor: ./run.sh [project.essprj]
set -e
here="$(cd "$(dirname "$0")" && pwd)"
exe="$here/src/bin/Release/net48/Essential.Editor.exe"
if [ ! -f "$exe" ] || [ -n "$(find "$here/src" "$here/lib" "$here/stubs" -newer "$exe" -type f \( -name '*.cs' -o -name '*.csproj' -o -name '*.resx' -o -name '*.xshd' \) 2>/dev/null | head -1)" ]; then
  dotnet build "$here/src/Essential.Editor.csproj" -c Release -nologo -v q
fi
export MONO_IOMAP=all
export PATH="$here/stubs/bin:$PATH"
args=()
for a in "$@"; do args+=("$(cd "$(dirname "$a")" && pwd)/$(basename "$a")"); done
exec mono "$exe" "${args[@]}"
