#!/usr/bin/env bash
# Starts Back end on this machine: builds it, lays out the example farm in run/ (a fresh copy of
# example/), installs the product into it with ssm (017) from its package XML, and prints how to
# reach it.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Backend.sln -v q -nologo
rm -rf run && cp -r example run
export SHAREPOINT_FARM="$PWD/run/farm.xml"
mono 017_SharePointSolutionManager/bin/Debug/ssm.exe install 017_SharePointSolutionManager/Backend.package.xml http://localhost:18080/
echo "Installed into the example farm $SHAREPOINT_FARM (progress in ssm.log): http://localhost:18080/"
echo "Consoles: SHAREPOINT_FARM=$SHAREPOINT_FARM mono 018_UpdateDownloadData/bin/Debug/UpdateDownloadData.exe"
