#!/bin/bash
# Builds the mind-map editor and runs its tests or starts it.
#   bash build.sh test              installs what is missing, builds, runs the tests
#   bash build.sh run [file.paper]  builds and starts the program, with the paper given
set -e
cd "$(dirname "$0")"

install_missing() {
    local missing=""
    [ -x /usr/bin/mono ] && [ -d /usr/lib/mono/4.8-api ] || missing="$missing mono-devel"
    command -v xvfb-run >/dev/null || missing="$missing xvfb xauth"
    ls /usr/lib/libgdiplus.so* /usr/lib/*/libgdiplus.so* >/dev/null 2>&1 || missing="$missing libgdiplus"
    [ -d /usr/share/fonts/truetype/dejavu ] || missing="$missing fonts-dejavu-core"
    command -v xdg-open >/dev/null || missing="$missing xdg-utils"
    if [ -n "$missing" ]; then
        local sudo=""
        [ "$(id -u)" = 0 ] || sudo=sudo
        $sudo apt-get update -qq
        DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -qq --no-install-recommends $missing
    fi
}

# The program's paths use backslashes; Mono takes them with MONO_IOMAP=all.
export MONO_IOMAP=all

with_display() {
    if [ -n "$DISPLAY" ]; then "$@"; else xvfb-run -a "$@"; fi
}

case "$1" in
    test)
        install_missing
        dotnet build tests/Paper.Tests/Paper.Tests.csproj -c Release
        out=tests/Paper.Tests/bin/Release/net48
        # The settings folder of the tests is a new temporary one.
        export XDG_CONFIG_HOME="$(mktemp -d)"
        xvfb-run -a mono "$out/xunit.console.exe" "$out/Paper.Tests.dll" -noappdomain -noshadow -parallel none
        ;;
    run)
        install_missing
        dotnet build src/Paper.csproj -c Release
        file=""
        [ -n "$2" ] && file="$(realpath "$2")"
        with_display mono src/bin/Release/net48/Paper.exe ${file:+"$file"}
        ;;
    *)
        echo "usage: bash build.sh test | run [file.paper]" >&2
        exit 2
        ;;
esac
