#!/usr/bin/env bash
# Starts the data service stand-in and the phone stand-in with the app, whose traffic goes to the service through the proxy setting.
set -e
cd "$(dirname "$0")/.."
for project in src stubs/PhoneHost stubs/DataService; do dotnet build -nologo -v q "$project" > /dev/null; done
port=${PORT:-8642}
mono stubs/DataService/bin/Debug/net48/DataService.exe "$port" stubs/DataService/seed.txt > /dev/null &
trap "kill $!" EXIT
sleep 1
http_proxy=http://127.0.0.1:$port mono stubs/PhoneHost/bin/Debug/net48/PhoneHost.exe src/bin/Debug/net48/Yelper.Phone.dll "$@"
