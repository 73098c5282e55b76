#!/usr/bin/env bash
# Installs what the build, the tests and the program need, starts CUPS and adds the printers
# Office and PDF (PDF the default). Run as root.
set -euo pipefail

apt-get update
DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends \
    mono-complete libgdiplus xvfb xauth xdotool cups cups-client printer-driver-cups-pdf \
    libcups2-dev gcc libc6-dev poppler-utils

running() { lpstat -r 2>/dev/null | grep -q 'scheduler is running'; }
running || cupsd
for i in $(seq 1 30); do running && break; sleep 1; done

lpadmin -p Office -E -v cups-pdf:/ -m drv:///sample.drv/generic.ppd
lpadmin -p PDF -E -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd
lpadmin -d PDF
lpoptions -d PDF >/dev/null
