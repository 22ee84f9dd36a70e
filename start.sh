#!/usr/bin/env bash
# Builds everything, starts the photo feed stand-in with its sample data, and starts the phone stand-in with the
# app, its web traffic sent to the feed through the http_proxy setting. The feed stops when the phone quits.
# With --offline the feed is not started, to try the app with the feed unreachable.
set -e
cd "$(dirname "$0")"
dotnet build BeautyAttention.slnx -nologo -v quiet -clp:ErrorsOnly
port=${FEED_PORT:-5080}
if [ "$1" != "--offline" ]; then
  dotnet stubs/PhotoFeed/bin/Debug/net10.0/PhotoFeed.dll --Port "$port" &
  feed=$!
  trap 'kill $feed 2>/dev/null' EXIT
  for i in $(seq 100); do (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.1; done
fi
http_proxy=http://127.0.0.1:$port dotnet stubs/Phone/bin/Debug/net10.0/Phone.dll src/bin/Debug/net10.0/BeautyAttention.dll
