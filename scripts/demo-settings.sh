#!/usr/bin/env bash
# Makes once, in run/, signing certificates for a demo endpoint and a demo client, and writes
# run/endpoint.settings.xml from the sample settings: the endpoint signs with endpoint.pfx and
# trusts the client's certificate. The client example signs with run/client.pfx.b64 and trusts the
# certificates in run/trusted-authors/, which its build copies beside the SDK.
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
run="$root/run"
mkdir -p "$run/trusted-authors"
for who in endpoint client; do
  if [ ! -f "$run/$who.pfx.b64" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=CloudStairs demo $who" \
      -keyout "$run/$who.key" -out "$run/$who.crt" 2>/dev/null
    openssl pkcs12 -export -inkey "$run/$who.key" -in "$run/$who.crt" -passout pass: -out "$run/$who.pfx"
    base64 -w0 "$run/$who.pfx" > "$run/$who.pfx.b64"
    openssl x509 -in "$run/$who.crt" -outform der -out "$run/trusted-authors/$who.cer"
    base64 -w0 "$run/trusted-authors/$who.cer" > "$run/$who.cer.b64"
  fi
done
sed -e "s|<SigningCertificate></SigningCertificate>|<SigningCertificate>$(cat "$run/endpoint.pfx.b64")</SigningCertificate>|" \
    -e "s|<TrustedAuthors>|<TrustedAuthors><string>$(cat "$run/client.cer.b64")</string>|" \
    "$root/CloudStairsEndPointCore/EndPoint/endpoint.settings.xml" > "$run/endpoint.settings.xml"
echo "settings: $run/endpoint.settings.xml"
