#!/usr/bin/env bash
# Stand-in for the backend's real certificate: makes a local CA and a server certificate for
# 127.0.0.1 and localhost in $CERT_DIR (default ~/.veltelio-cert) and adds the CA to this machine's
# trusted certificates (Debian ca-certificates), so the app's normal HTTPS check accepts the
# ApiServer stand-in. Idempotent: does nothing when the certificate exists and is still trusted.
set -euo pipefail
DIR="${CERT_DIR:-$HOME/.veltelio-cert}"
TRUST=/usr/local/share/ca-certificates/veltelio-local-ca-$(printf %s "$DIR" | md5sum | cut -c1-8).crt
SUDO=""; [ "$(id -u)" = 0 ] || SUDO=sudo

if ! command -v openssl >/dev/null || ! command -v update-ca-certificates >/dev/null; then
	$SUDO apt-get update -qq && $SUDO DEBIAN_FRONTEND=noninteractive apt-get install -y -qq openssl ca-certificates >/dev/null
fi
mkdir -p "$DIR"; cd "$DIR"

if [ -f server.pfx ] && [ -f "$TRUST" ] && cmp -s ca.crt "$TRUST" \
	&& openssl x509 -in server.crt -noout -checkend 86400 >/dev/null \
	&& openssl verify -CAfile /etc/ssl/certs/ca-certificates.crt server.crt >/dev/null 2>&1; then
	echo "certificate in $DIR already made and trusted"; exit 0
fi

rm -f ca.* server.*
openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 -keyout ca.key -out ca.crt \
	-subj "/CN=Veltelio Local Test CA" \
	-addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
openssl req -newkey rsa:2048 -nodes -sha256 -keyout server.key -out server.csr -subj "/CN=127.0.0.1" 2>/dev/null
cat > server.ext <<'EOF'
basicConstraints=CA:FALSE
keyUsage=critical,digitalSignature,keyEncipherment
extendedKeyUsage=serverAuth
subjectAltName=IP:127.0.0.1,DNS:localhost
authorityKeyIdentifier=keyid
subjectKeyIdentifier=hash
EOF
openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 825 -sha256 \
	-extfile server.ext -out server.crt 2>/dev/null
# PFX with an empty password, which Kestrel loads.
openssl pkcs12 -export -out server.pfx -inkey server.key -in server.crt -certfile ca.crt -passout pass:
chmod 600 ca.key server.key server.pfx
rm -f server.csr server.ext

$SUDO cp ca.crt "$TRUST"
$SUDO update-ca-certificates >/dev/null 2>&1 || $SUDO update-ca-certificates
openssl verify -CAfile /etc/ssl/certs/ca-certificates.crt server.crt
echo "certificate made in $DIR and its CA trusted"
