#!/usr/bin/env bash
# Starts the service, runs the tests against it, and stops what it started.
cd "$(dirname "$0")"
./start.sh || { ./stop.sh; exit 1; }
dotnet test tests
rc=$?
./stop.sh
exit $rc
