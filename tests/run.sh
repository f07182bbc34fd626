#!/usr/bin/env bash
# Builds rvasvc, runs it under mono-service beside the SQL Server stand-in, and checks it end to end.
set -u
cd "$(dirname "$0")/.."
dotnet build -nologo -v q -o bin/test >/dev/null || { echo "build failed"; echo "0 passed, 1 failed"; exit 1; }
work=$(mktemp -d)
secret=$(sed -n 's/.*key="secret" value="\([^"]*\)".*/\1/p' App.config)
passed=0 failed=0 stub=
check() { if "${@:2}"; then passed=$((passed + 1)); echo "ok   $1"; else failed=$((failed + 1)); echo "FAIL $1"; fi; }
listening() { grep -q ':0715 ' /proc/net/udp; }  # UDP port 1813
start() {  # $1 names the run's event log folder and lock file
  MONO_EVENTLOG_TYPE=local:$work/$1 mono-service -l:$work/$1.lock bin/test/rvasvc.exe
  for i in $(seq 100); do listening && return; sleep 0.2; done
}
stop() {  # SIGTERM to the pid in the lock file; fails unless the process ends within 5 seconds
  local pid=$(cat $work/$1.lock)
  kill $pid
  for i in $(seq 25); do kill -0 $pid 2>/dev/null || return 0; sleep 0.2; done
  return 1
}
cleanup() {
  for f in "$work"/*.lock; do [ -f "$f" ] && kill -9 $(cat "$f") 2>/dev/null; done
  [ -n "$stub" ] && kill $stub
  rm -rf "$work"
}
trap cleanup EXIT
send() {  # $1 acct or auth; the rest are attribute lines. Succeeds on a verified answer.
  local type=$1; shift
  printf '%s\n' "$@" | radclient -r 1 -t 2 127.0.0.1:1813 $type "$secret" >/dev/null 2>&1
}
unanswered() { ! send "$@"; }
malformed() {  # Accounting-Requests whose last attribute is 0 long or runs past the data; succeeds on answers
  python3 - "$secret" <<'PY'
import hashlib, socket, sys
s = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
s.settimeout(2)
for bad in (bytes([1, 0]), bytes([1, 9, 65])):
    attrs = b'\x2c\x04S4' + bad
    head = bytes([4, 9, 0, 20 + len(attrs)])
    s.sendto(head + hashlib.md5(head + bytes(16) + attrs + sys.argv[1].encode()).digest() + attrs, ('127.0.0.1', 1813))
    s.recv(20)
PY
}
logged() { grep -rqaF "$2" "$work/$1"; }
query() { [ "$(sqlite3 "$work/db" "$1")" = "$2" ]; }

sqlite3 "$work/db" < rvasvc.sql
python3 stubs/sqlserver.py 1433 "$work/db" & stub=$!
start run1
check "listens on UDP port 1813" listening
check "answers an Accounting-Request with Cisco attributes" send acct 'User-Name = "alice"' \
  'NAS-IP-Address = 10.1.2.3' 'NAS-Port = 7' 'Acct-Status-Type = Stop' 'Acct-Session-Id = "S1"' \
  'Acct-Session-Time = 42' 'Called-Station-Id = "5551234"' 'h323-conf-id = "h323-conf-id=3A2F 11"' \
  'h323-gw-id = "h323-gw-id=gw1"' 'h323-incoming-conf-id = "h323-incoming-conf-id=AB CD"'
check "answers an Accounting-Request with no User-Name" send acct 'NAS-IP-Address = 10.1.2.4' \
  'NAS-Port = 8' 'Acct-Status-Type = Start' 'Acct-Session-Id = "S2"' 'Called-Station-Id = "5550000"'
check "gives no answer to an Access-Request" unanswered auth 'User-Name = "alice"'
check "logs the answer with debug on" logged run1 "Sending Accounting-Response for"
sleep 5
check "stores each record with its decoded values" query "SELECT username, nasipaddress, nasport, accttype,
  acctsessid, acctsesstime, calledstationid, h323confid, h323gwid, h323incconfid FROM VoIP_ACCTPAK ORDER BY acctsessid" \
  "alice|10.1.2.3|7|Stop|S1|42|5551234|3A2F 11|gw1|AB CD
|10.1.2.4|8|Start|S2|0|5550000|||"
check "stores a missing User-Name as NULL" query "SELECT count(*) FROM VoIP_ACCTPAK WHERE username IS NULL" 1
sleep 3
check "writes each record once" query "SELECT count(*) FROM VoIP_ACCTPAK" 2
check "ends on SIGTERM" stop run1

kill $stub; wait $stub 2>/dev/null; stub=
start run2
check "answers without the database" send acct 'Acct-Session-Id = "S3"'
check "answers when an attribute's length is 0 or runs past the data" malformed
check "logs that the database can't be reached" logged run2 "you must have SQL or MSDE Installed"
stop run2

echo "$passed passed, $failed failed"
[ $failed -eq 0 ]
