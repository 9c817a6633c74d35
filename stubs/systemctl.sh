#!/usr/bin/env bash
# Stand-in for systemd's systemctl, for machines where systemd is not PID 1 (these build and CI machines).
# It fetches Debian's daemonless `systemctl` package (which reads the unit files in /etc/systemd/system and
# really starts and stops their processes, but cannot freeze or thaw) into stubs/systemctl/ once, and runs
# the command it is given with that systemctl first on PATH, e.g. stubs/systemctl.sh dotnet test tests/...
set -euo pipefail

stubs="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
if [ ! -x "$stubs/systemctl/usr/bin/systemctl" ]; then
    download="$(mktemp -d)"
    (cd "$download" && { apt-get download systemctl || { apt-get update && apt-get download systemctl; }; })
    dpkg-deb -x "$download"/systemctl_*.deb "$stubs/systemctl"
    rm -rf "$download"
fi

PATH="$stubs/systemctl/usr/bin:$PATH" exec "$@"
