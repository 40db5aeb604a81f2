#!/bin/sh
# Installer of "Example Product 1.2" from the example catalog of the update server stand-in.
# It needs 1.1 installed first (its prerequisite in updates.xml). The installer service stand-in
# runs it with /bin/sh; it pretends to install for two seconds and exits with 0 (success).
echo "Example Product 1.2: installing from $(dirname "$0")"
sleep 2
echo "Example Product 1.2: installed"
exit 0
