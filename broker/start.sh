#!/usr/bin/env bash
# Starts the messaging broker the endpoint and the client use: Mosquitto with a TLS listener on
# messaging.example:5671 (pointed at this machine), a CA and server certificate made once with
# openssl, and a password file with the user cloudstairs / cloudstairs.
# The CA goes to broker/run/ca.crt, which the build copies into TrustedCertificates/.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
run="$here/run"
mkdir -p "$run"

if ! command -v mosquitto >/dev/null 2>&1 && [ ! -x /usr/sbin/mosquitto ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mosquitto >/dev/null
fi

grep -qE '^127\.0\.0\.1\s+messaging\.example' /etc/hosts || echo '127.0.0.1 messaging.example' >> /etc/hosts

if [ ! -f "$run/server.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=CloudStairs Test CA" \
    -keyout "$run/ca.key" -out "$run/ca.crt" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=messaging.example" \
    -keyout "$run/server.key" -out "$run/server.csr" 2>/dev/null
  printf 'subjectAltName=DNS:messaging.example\n' > "$run/server.ext"
  openssl x509 -req -in "$run/server.csr" -CA "$run/ca.crt" -CAkey "$run/ca.key" -CAcreateserial \
    -days 3650 -extfile "$run/server.ext" -out "$run/server.crt" 2>/dev/null
fi

if [ ! -f "$run/passwd" ]; then
  touch "$run/passwd" && chmod 600 "$run/passwd"
  mosquitto_passwd -b "$run/passwd" cloudstairs cloudstairs
fi
chmod 644 "$run"/*.key "$run/passwd"

cat > "$run/mosquitto.conf" <<CONF
per_listener_settings true
listener 5671 127.0.0.1
cafile $run/ca.crt
certfile $run/server.crt
keyfile $run/server.key
password_file $run/passwd
allow_anonymous false
CONF

listening() { (exec 3<>/dev/tcp/127.0.0.1/5671) 2>/dev/null; }

# A broker already on the port but serving another CA's certificate (another checkout) is replaced.
if listening && ! openssl s_client -connect 127.0.0.1:5671 \
     -CAfile "$run/ca.crt" -verify_return_error </dev/null >/dev/null 2>&1; then
  pkill -x mosquitto || true
  for _ in $(seq 50); do listening || break; sleep 0.1; done
fi
if ! listening; then
  mosquitto_bin=$(command -v mosquitto || echo /usr/sbin/mosquitto)
  "$mosquitto_bin" -d -c "$run/mosquitto.conf"
  for _ in $(seq 50); do listening && break; sleep 0.1; done
fi
echo "broker: messaging.example:5671 (CA $run/ca.crt)"
