#!/bin/sh
# Installs what the build, tests and program need, and points updates.example at this machine with a self-signed
# certificate for the update server stand-in. Safe to run twice.
set -e
cd "$(dirname "$0")"
if ! dpkg -s mono-complete xvfb xauth ca-certificates-mono openssl python3 >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb xauth ca-certificates-mono openssl python3
fi
grep -q ' updates.example$' /etc/hosts || echo '127.0.0.1 updates.example' >> /etc/hosts
if [ ! -f updates.example.key ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=updates.example \
        -addext subjectAltName=DNS:updates.example -keyout updates.example.key -out updates.example.crt
fi
if ! cmp -s updates.example.crt /usr/local/share/ca-certificates/updates.example.crt; then
    cp updates.example.crt /usr/local/share/ca-certificates/
    update-ca-certificates
fi
