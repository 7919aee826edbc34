#!/bin/sh
# Stand-in for a flash package: it prints the arguments it was given, each in brackets, and exits 0.
printf 'Flash package arguments:'
printf ' [%s]' "$@"
echo
