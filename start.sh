#!/usr/bin/env bash
# Starts Back end on this machine: builds it, lays out the example farm in run/ (a fresh copy of
# example/, each web application's bin/ and _layouts/ holding the host's stand-in libraries and
# scripts), starts PostgreSQL and
# the SQL Server stand-in, then the web host (the IIS stand-in), installs the product into the farm
# with ssm (017) from its package XML and prints the URL. Ctrl+C stops it all.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all MONO_EVENTLOG_TYPE="local:$PWD/run/eventlog"
dotnet build Backend.sln -v q -nologo
rm -rf run && cp -r example run
export SHAREPOINT_FARM="$PWD/run/farm.xml"
for app in run/webapps/*/; do
    mkdir -p "$app/bin"
    cp stubs/SharePoint/bin/Debug/Microsoft.SharePoint.dll stubs/Replacements/bin/Debug/Replacements.dll "$app/bin/"
    mkdir -p "$app/_layouts" && cp -r stubs/SharePoint/Layouts/. "$app/_layouts/"
done
stubs/SqlServer/start.sh RatingStore 004_MicrosoftMSITRatings/Sql/RatingStore.sql 008_MicrosoftMSITDownloadTracker/Sql/DownloadTracker.sql \
    EDS stubs/SqlServer/eds.sql > /dev/null
mono stubs/WebHost/bin/Debug/WebHost.exe > run/webhost.log 2>&1 &
host=$!
trap 'kill $host 2>/dev/null || true; wait $host 2>/dev/null || true; stubs/SqlServer/stop.sh > /dev/null' EXIT
until grep -q "WebHost: ready" run/webhost.log 2>/dev/null; do kill -0 $host; sleep 0.5; done
mono 017_SharePointSolutionManager/bin/Debug/ssm.exe install 017_SharePointSolutionManager/Backend.package.xml http://localhost:18080/
echo "Back end runs at http://localhost:18080/ (Central Administration: http://localhost:18090/); farm $SHAREPOINT_FARM, log run/webhost.log, install progress ssm.log."
echo "Consoles: SHAREPOINT_FARM=$SHAREPOINT_FARM mono 018_UpdateDownloadData/bin/Debug/UpdateDownloadData.exe"
wait $host
