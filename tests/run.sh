#!/usr/bin/env bash
# Starts the built program as the README does, on files made in a temporary folder, and presses OK
# on each message box it shows. Needs an X display: xvfb-run -a bash tests/run.sh
set -u
exe="$(cd "$(dirname "$0")/.." && pwd)/src/bin/Release/net48/QbookSLP.exe"
cd "$(mktemp -d)"
unset QB_COMPANY_FILE
passed=0 failed=0

# check NAME GOT WANT
check() {
  if [ "$2" = "$3" ]; then passed=$((passed + 1)); else
    failed=$((failed + 1)); printf 'FAIL: %s\ngot:  %q\nwant: %q\n' "$1" "$2" "$3"; fi
}

# run CAPTION ARG...: starts the program, presses OK on the box CAPTION (none if empty), prints the exit code
run() {
  local caption=$1; shift
  timeout 60 mono "$exe" "$@" & local pid=$!
  [ -z "$caption" ] || timeout 60 xdotool search --sync --name "$caption" key --window %1 Return >/dev/null 2>&1
  wait $pid; echo $?
}

printf '1~000100000 ~Cash         \n2~000123456 ~Sales\n2~000023456-~Returns   \n' > lines.txt
touch named.txt open.txt comma.txt
entry=$'2026-12-01\tSLP\tDebit\tCash\t1000.00\t@\n2026-12-01\tSLP\tCredit\tSales\t1234.56\t@\n2026-12-01\tSLP\tCredit\tReturns\t-234.56\t@'

check "post to the named company file" "$(run '' US lines.txt 3 2026-12-01 Store named.txt)" 0
check "named company file" "$(cat named.txt)" "${entry//@/Store}"

check "post under a culture with a decimal comma" "$(export LC_ALL=de_DE.UTF-8 2>/dev/null; run '' US lines.txt 3 2026-12-01 Store comma.txt)" 0
check "amounts under a culture with a decimal comma" "$(cat comma.txt)" "${entry//@/Store}"

check "post to the open company file" "$(QB_COMPANY_FILE=open.txt run '' US lines.txt 3 2026-12-01 None)" 0
check "open company file" "$(cat open.txt)" "${entry//@/}"

check "too few arguments" "$(run "Hmm, Something's missing..." US lines.txt 3 2026-12-01)" 1
check "empty list" "$(run "Hmm, Something's missing..." US lines.txt 0 2026-12-01 None named.txt)" 2
check "no company file open" "$(run 'Yikes!' US lines.txt 3 2026-12-01 None)" 3

before=$(cat named.txt)
check "entry out of balance" "$(run 'Something went wrong.' US lines.txt 2 2026-12-01 None named.txt)" 4
check "company file unchanged" "$(cat named.txt)" "$before"

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
