#!/usr/bin/env bash
# Builds Back end and runs all its tests, with PostgreSQL and the SQL Server stand-in (stubs/SqlServer)
# started for them and stopped afterwards.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all MONO_EVENTLOG_TYPE="local:${TMPDIR:-/tmp}/backend-eventlog"
dotnet build Backend.sln -nologo -v q
stubs/SqlServer/start.sh RatingStore 004_MicrosoftMSITRatings/Sql/RatingStore.sql 008_MicrosoftMSITDownloadTracker/Sql/DownloadTracker.sql \
    EDS stubs/SqlServer/eds.sql > /dev/null
trap 'stubs/SqlServer/stop.sh > /dev/null' EXIT
dotnet test Backend.sln --no-build
