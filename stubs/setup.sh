#!/bin/sh
# Installs what the build, tests and program need, and points updates.example at this machine with a self-signed
# certificate for the update server stand-in. Safe to run twice.
set -e
if ! dpkg -s mono-complete xvfb xauth ca-certificates-mono openssl python3 >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb xauth ca-certificates-mono openssl python3
fi
grep -q ' updates.example$' /etc/hosts || echo '127.0.0.1 updates.example' >> /etc/hosts
if [ ! -f /etc/ssl/private/updates.example.key ]; then
    # A subject of its own, so that Mono's store never takes it for an earlier one
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=updates.example/O=$(date +%s)" \
        -addext subjectAltName=DNS:updates.example -keyout /etc/ssl/private/updates.example.key \
        -out /usr/local/share/ca-certificates/updates.example.crt
    update-ca-certificates
fi
