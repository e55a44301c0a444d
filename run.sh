#!/bin/bash
# ./run.sh test: installs what is missing, builds, runs the tests.  ./run.sh example: runs the example host.
set -e
cd "$(dirname "$0")"
packages="mono-devel libmono-system-web4.0-cil libmono-system-windows-forms4.0-cil libmono-sqlite4.0-cil xvfb xauth gcc"
if ! dpkg -s $packages >/dev/null 2>&1; then
	apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
fi
version=2.0 port=18080
dotnet build -v q -nologo $([ "$1" = example ] && echo example || echo tests)
python3 stubs/update_server.py $port $version &
trap "kill $!" EXIT
sleep 1
export http_proxy=http://127.0.0.1:$port MONO_IOMAP=all
if [ "$1" = example ]; then
	xvfb-run -a mono example/bin/Debug/net48/example.exe $version
else
	export MONO_REGISTRY_PATH=$(mktemp -d)
	xvfb-run -a dotnet test --no-build tests -- xUnit.ShadowCopy=false
fi
