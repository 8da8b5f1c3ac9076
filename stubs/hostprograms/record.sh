#!/bin/sh
# Stand-in for the host programs 017_TableService starts (Shutdown.exe, SMARTTouchService.exe), installed under their
# names where the service looks for them: it shuts down, restarts and starts nothing, it only appends its name and
# arguments to hostprograms.log beside itself (or to $HOST_PROGRAM_RECORD) and exits 0.
echo "$(basename "$0") $*" >> "${HOST_PROGRAM_RECORD:-$(dirname "$0")/hostprograms.log}"
