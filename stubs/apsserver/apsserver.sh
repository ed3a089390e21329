#!/usr/bin/env bash
# Stand-in for the APS Server, the service that drives the controllers (see README): not the real
# server. It only registers its version and keeps its heartbeat, so that the database procedure
# APSServerOnline answers online; commands that the panel queues for it are left alone.
# Usage: apsserver.sh <psql connection string>
version=84
while true; do
    psql "$1" -q -c "delete from APSServerStav; insert into APSServerStav (Verze, Heartbeat) values ($version, localtimestamp)" >/dev/null
    sleep 20
done
