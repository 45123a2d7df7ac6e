#!/usr/bin/env bash
# Builds the program and the example model into out/, starts the stand-in price sites
# (stubs/PriceSites) on loopback, then starts the program with http_proxy pointing at them.
set -e
cd "$(dirname "$0")"
PORT=${PORT:-8089}
dotnet build PriceAnalysis -o out
dotnet build examples/SampleModel -o out
dotnet build stubs/PriceSites -o out/PriceSites
mono out/PriceSites/PriceSites.exe "$PORT" stubs/PriceSites/prices.csv &
trap 'kill $!' EXIT
cd out
http_proxy=http://127.0.0.1:$PORT mono PriceAnalysis.exe
