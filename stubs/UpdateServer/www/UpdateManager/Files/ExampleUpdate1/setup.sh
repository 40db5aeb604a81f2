#!/bin/sh
# Installer of "Example Product 1.1" from the example catalog of the update server stand-in.
# The installer service stand-in runs it with /bin/sh; it pretends to install for two seconds
# (so the install marquee can be seen) and exits with 0, which means success.
echo "Example Product 1.1: installing from $(dirname "$0")"
sleep 2
echo "Example Product 1.1: installed"
exit 0
