#!/usr/bin/env bash
# Installs what the program and its tests run on, when missing: Debian's Mono with Windows Forms
# and web services, and Xvfb for a display.
set -e
need=""
command -v mono >/dev/null || need="$need mono-runtime"
[ -f /usr/lib/mono/4.5/System.Windows.Forms.dll ] || need="$need libmono-system-windows-forms4.0-cil"
[ -f /usr/lib/mono/4.5/System.Web.Services.dll ] || need="$need libmono-system-web-services4.0-cil"
# xunit's console runner, which runs the tests under Mono, reads its options with LINQ to XML and
# needs the .NET Standard facades (System.Runtime, ...) that come with mono-devel.
[ -f /usr/lib/mono/4.5/System.Xml.Linq.dll ] || need="$need libmono-system-xml-linq4.0-cil"
[ -f /usr/lib/mono/4.5/Facades/System.Runtime.dll ] || need="$need mono-devel"
command -v xvfb-run >/dev/null || need="$need xvfb"
command -v xauth >/dev/null || need="$need xauth"
if [ -n "$need" ]; then
    SUDO=""; [ "$(id -u)" = 0 ] || SUDO=sudo
    $SUDO apt-get update
    DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y --no-install-recommends $need
fi
