#!/usr/bin/env bash
# Runs the built steam_helper as a user would, on a workshop folder made here.
set -u
cd "$(dirname "$0")/.."
w=$(mktemp -d)
trap 'rm -rf "$w"' EXIT
dotnet build -nologo -v q src/client/wefd-helper-cs -o "$w/bin" >"$w/log" || { cat "$w/log"; exit 1; }
export STEAM_WORKSHOP="$w/ws"
mkdir -p "$w/ws/42/maps" "$w/ws/7"
seq 1000 >"$w/ws/42/about.txt"
echo map >"$w/ws/42/maps/a.txt"
pass=0
fail=0

run() # the helper's arguments; prints "exit stdout | stderr", lines joined by spaces
{
    "$w/bin/steam_helper" "$@" >"$w/out" 2>"$w/err"
    echo "$? $(tr '\n' ' ' <"$w/out")| $(tr '\n' ' ' <"$w/err")"
}

expect() # name, pattern, text that must match it
{
    if [[ $3 =~ $2 ]]
    then
        pass=$((pass + 1))
    else
        fail=$((fail + 1))
        echo "FAIL $1: $3"
    fi
}

expect download '^0 progress:[0-9.]+ progress:100\.0 done \| info:Subscribed $' "$(run download 42)"
expect files '^same$' "$(diff -r "$w/ws/42" "$w/ws/content/221100/42" && echo same)"
expect subscribe '^0 subscribed \| info:Subscribed $' "$(run subscribe 7)"
expect 'subscribe failed' '^1 \| error:Subscribe failed $' "$(run subscribe 9)"
expect subscriptions '^42 7 $' "$(tr '\n' ' ' <"$w/ws/subscribed.txt")"
expect 'unknown item' '^1 \| error:Download failed or timed out $' "$(run download 9)"
expect 'invalid fileId' '^1 \| error:Invalid fileId $' "$(run download x)"
expect usage '^1 \| error:Usage: ' "$(run download)"
expect 'no Steam' '^1 \| error:Steam not running: ' "$(STEAM_WORKSHOP="$w/none" run download 42)"
echo "$pass passed, $fail failed"
[ "$fail" = 0 ]
