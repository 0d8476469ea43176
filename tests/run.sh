#!/usr/bin/env bash
# Builds OutputSMS, runs it through the modem's stand-in (stubs/modem.py) and checks all it printed
# and every SMS the modem took. Ends with "N passed, N failed"; exits non-zero on any failure.
cd "$(dirname "$0")/.." || exit 1
dotnet build src -c Release -v q -nologo || exit 1
exe=src/bin/Release/net48/OutputSMS.exe
passed=0 failed=0

check() { # name, the whole expected output, command
    local name=$1 expected=$2 got
    shift 2
    got=$("$@" 2>&1)
    if [ "$got" == "$expected" ]; then
        passed=$((passed + 1))
    else
        failed=$((failed + 1))
        printf 'FAIL: %s\n--- expected:\n%s\n--- got:\n%s\n' "$name" "$expected" "$got"
    fi
}

modem="python3 stubs/modem.py"
check "no arguments: the settings' SMS" \
    'modem on /dev/ttyUSB0 at 9600 baud: SMS to "+15550100": "Test message"' $modem mono $exe
check "all four arguments override the settings" \
    'modem on /dev/ttyUSB1 at 115200 baud: SMS to "+15550100": "Line one\nLine two"' \
    $modem --port /dev/ttyUSB1 mono $exe $'+1555"0100\r' $'Line one\nLine\x1a two' /dev/ttyUSB1 115200
check "an empty number keeps the setting" \
    'modem on /dev/ttyUSB0 at 9600 baud: SMS to "+15550100": "Hi"' $modem mono $exe "" "Hi"
check "a port that is not there" 'ERROR : Port Not Available' $modem mono $exe "" "" /dev/ttyUSB9
nobaud=$(mktemp -d)
cp $exe $nobaud && sed '/"baudrate"/d' $exe.config > $nobaud/OutputSMS.exe.config
check "no baud rate in the settings or the arguments" 'ERROR : Parameter missing' $modem mono $nobaud/OutputSMS.exe
rm -r $nobaud
check "a baud rate that is not a number" 'ERROR : Input string was not in a correct format.' \
    $modem mono $exe "" "" "" fast

echo "$passed passed, $failed failed"
[ "$failed" == 0 ]
