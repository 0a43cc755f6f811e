#!/bin/sh
# Stand-in for the system's URL opener (xdg-open): instead of starting a web browser it records
# each URL it is given, one a line, in $RDM_URL_RECORD (default /tmp/rdm-opened-urls.txt).
# A run points the program at it with RDM_URL_OPENER=/path/to/stubs/url-opener.sh.
printf '%s\n' "$1" >> "${RDM_URL_RECORD:-/tmp/rdm-opened-urls.txt}"
