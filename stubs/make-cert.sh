#!/bin/sh
# Stand-in support for the Azure AD B2C stand-in (stubs/ApiServer): makes the self-signed certificate for
# 127.0.0.1 and localhost that the server's HTTPS endpoint uses and signs its tokens with, into
# stubs/ApiServer/certs (or the folder given as $1), and makes this machine trust it (update-ca-certificates),
# so that .NET's HttpClient (MSAL) and curl (stubs/browser/xdg-open) accept it. Needs root for the trust store.
set -e
dir="${1:-$(dirname "$0")/ApiServer/certs}"
mkdir -p "$dir"
if [ ! -s "$dir/server.crt" ] || [ ! -s "$dir/server.key" ]; then
    openssl req -x509 -newkey rsa:2048 -sha256 -nodes -days 825 -subj "/CN=127.0.0.1" \
        -addext "subjectAltName=IP:127.0.0.1,DNS:localhost" \
        -addext "basicConstraints=critical,CA:TRUE" \
        -addext "keyUsage=critical,digitalSignature,keyEncipherment,keyCertSign" \
        -addext "extendedKeyUsage=serverAuth" \
        -keyout "$dir/server.key" -out "$dir/server.crt" 2>/dev/null
fi
cp "$dir/server.crt" /usr/local/share/ca-certificates/quararia-apiserver.crt
update-ca-certificates >/dev/null 2>&1
echo "certificate: $dir/server.crt (trusted)"
