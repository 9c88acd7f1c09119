#!/bin/bash
# Setup step standing in for what installers leave in HKEY_CLASSES_ROOT of a Windows machine, written into
# Mono's registry (ClassesRoot lives in the machine store: $MONO_REGISTRY_PATH, else /etc/mono/registry):
# the URL protocols of the unified CA client (all pointing at the stand-in stubs/CAClient) and the CamView class id.
# Usage: stubs/setup-registry.sh [path/to/CAClient.exe]   (default: the newest build under stubs/CAClient/bin)
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
exe=${1:-$(ls -t "$here"/CAClient/bin/*/net48/CAClient.exe 2>/dev/null | head -1 || true)}
[ -f "$exe" ] || { echo "CAClient.exe not found: build stubs/CAClient first or pass its path" >&2; exit 1; }
exe=$(cd "$(dirname "$exe")" && pwd)/$(basename "$exe")
root=${MONO_REGISTRY_PATH:-/etc/mono/registry}/ClassesRoot
mkdir -p "$root" 2>/dev/null && [ -w "$root" ] || { echo "cannot write $root: run as root, or set MONO_REGISTRY_PATH for this and every run" >&2; exit 1; }

esc() { sed -e 's/&/\&amp;/g' -e 's/</\&lt;/g' -e 's/>/\&gt;/g' -e 's/"/\&quot;/g' <<<"$1"; }
# key 'A\B' 'name=value'... : Mono keeps a key as a lower-case folder holding values.xml
key() {
  local dir="$root/$(tr 'A-Z\\' 'a-z/' <<<"$1")"; shift
  mkdir -p "$dir"
  { echo "<values>"
    for nv in "$@"; do printf '<value name="%s"\ntype="string">%s</value>\n' "$(esc "${nv%%=*}")" "$(esc "${nv#*=}")"; done
    echo "</values>"; } > "$dir/values.xml"
}

# FJGGFWSIGNUU: CryptoHelper's own; the vendors' envelope protocols (the stored 统一CA客户端CA厂商) and the
# seal protocols CamViewer.EncMapSignAgreement maps them to.
for p in FJGGFWSIGNUU fjreachjjm KtWebTriggerSigna EncryptDecryptClientFjsggzy szonejjm SZFileEncFJ \
         fjreach HRTSEAL szonessp SZPdfSealFJ FJGGFWCAUU; do
  key "$p" "=URL:$p" "URL Protocol="
  key "$p\\shell\\open\\command" "=\"$exe\" \"%1\""
done
key 'CLSID\{3AF37DC1-9B07-402B-95F6-146C89092CFF}' '=CamView Control'
echo "registered $exe in $root"
