#!/usr/bin/env bash
# Starts the stand-ins on 127.0.0.1 that the tests and a try of the program need; each one that is
# already listening is left as it is. Logs, and the SMTP stand-in's messages, go to $STUB_DIR.
#   MariaDB (3306) with hrd_schema.sql loaded: the HRD log, DSN HRDLOG in odbc.ini (set ODBCINI)
#   hrd_logbook.py (7826): HRD Logbook's TCP interface, inserting through that DSN
#   smtp_server.py (2525): STARTTLS, user alerts, password smtppass, messages in $STUB_DIR/mail
#   update_server.py (8091): the new-release check, reached through http_proxy
set -eu
here=$(cd "$(dirname "$0")" && pwd)
state=${STUB_DIR:-/tmp/wsjtx-hrd-stubs}
mkdir -p "$state"
export ODBCINI="$here/odbc.ini"

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
wait_for() {
	for _ in $(seq 150); do listening "$1" && return 0; sleep 0.2; done
	echo "nothing listens on port $1, see $state/$1.log" >&2; return 1
}
start() {
	local port=$1; shift
	listening "$port" || { nohup "$@" > "$state/$port.log" 2>&1 & wait_for "$port"; }
}

if ! mysqladmin ping > /dev/null 2>&1; then
	nohup mysqld_safe --user=mysql > "$state/3306.log" 2>&1 &
	for _ in $(seq 60); do mysqladmin ping > /dev/null 2>&1 && break; sleep 1; done
fi
mysql < "$here/hrd_schema.sql"

start 7826 /usr/bin/python3 "$here/hrd_logbook.py" --port 7826 --dsn HRDLOG --user hrd --password hrdpass
start 2525 /usr/bin/python3 "$here/smtp_server.py" --port 2525 --user alerts --password smtppass --folder "$state/mail"
start 8091 /usr/bin/python3 "$here/update_server.py" --port 8091 --version "${UPDATE_VERSION:-1.5.0}"
