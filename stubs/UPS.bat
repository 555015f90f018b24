#!/bin/sh
# Stand-in for the install's UPS.bat (the command that switches the UPS off; stubs/, named in the README): it only
# records that it ran and with which arguments, one line in $PLATINUM_STUBS_LOG (default: stubs-calls.log in the
# working folder). It never switches anything off.
echo "UPS.bat $*" >> "${PLATINUM_STUBS_LOG:-stubs-calls.log}"
