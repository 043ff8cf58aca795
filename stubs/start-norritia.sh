#!/usr/bin/env bash
# Starts norritia as a user would, from the sample install folder stubs/install, with the
# support-service stand-in on 127.0.0.1:18080 and the SQL Server stand-in on 127.0.0.1:14330;
# the stand-ins stop when the window closes.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
exe="$here/../001_norritia/bin/Debug/net48/norritia.exe"
python3 "$here/support_service.py" 18080 "$here/support_data.json" &
python3 "$here/sql_server.py" 14330 "$here/sql_server_data.json" &
trap 'kill $(jobs -p)' EXIT
sed -i 's#key="serviceaddress" value="[^"]*"#key="serviceaddress" value="http://127.0.0.1:18080/doit.asmx/"#' "$exe.config"
cd "$here/install"
MONO_IOMAP=all mono "$exe"
