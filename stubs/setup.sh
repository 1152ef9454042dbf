#!/usr/bin/env bash
# Prepares this machine for AssistTool's end-to-end run, and is safe to run again: installs Mono
# and OpenVPN from Debian's packages, makes a fresh self-signed client certificate and installs it
# into Mono's LocalMachine "My" store, starts OpenVPN on TCP port 15000 with its log at
# /var/log/openvpn/openvpn0.log and the test server stand-in on http://localhost:18080/, and
# waits until both listen.
set -euo pipefail
cd "$(dirname "$0")"

dpkg -s mono-devel openvpn openssl >/dev/null 2>&1 || {
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel openvpn openssl
}

# The subject is CertificateSubjectName in Properties/Resources.resx.
work=$(mktemp -d)
openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj "/CN=AssistTool Client" \
    -keyout "$work/key.pem" -out "$work/cert.pem" 2>/dev/null
openssl pkcs12 -export -in "$work/cert.pem" -inkey "$work/key.pem" -out "$work/client.pfx" -passout pass:setup \
    -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
mcs -nologo -r:Mono.Security -out:"$work/InstallCertificate.exe" InstallCertificate.cs
mono "$work/InstallCertificate.exe" "$work/client.pfx" setup
rm -rf "$work"

listening() { # $1 = TCP port: true once something listens on it
    grep -qi ":$(printf '%04X' "$1") [0-9A-F:]* 0A " /proc/net/tcp /proc/net/tcp6
}

mkdir -p /var/log/openvpn
pgrep -f "openvpn .*--port 15000" >/dev/null || openvpn --daemon --dev null --proto tcp-server --local 127.0.0.1 --port 15000 \
    --log-append /var/log/openvpn/openvpn0.log

if ! listening 18080; then
    dotnet build -nologo -v q PortCheckServer
    nohup dotnet run --no-build --project PortCheckServer </dev/null >/tmp/PortCheckServer.log 2>&1 &
fi

for _ in $(seq 60); do
    listening 15000 && listening 18080 && exit 0
    sleep 1
done
echo "setup: OpenVPN or the test server did not start" >&2
exit 1
