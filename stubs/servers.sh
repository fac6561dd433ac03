#!/bin/bash
# Starts/stops the stand-in servers on 127.0.0.1: the game server (stubs/GameServer, port of setting "server" in
# src/Assets/Resources/settings.txt), the resource web server (python3 http.server on stubs/www, port 9180), the
# FTP server of the face images (stubs/ftp.py, Debian's python3-pyftpdlib, port of setting "ftp"; files in
# $DIR/ftp, which the game server reads) and the mail server of the debug log (Debian's python3-aiosmtpd, port of
# setting "mail"; what it receives goes to $DIR/mail.log).
# Usage: stubs/servers.sh start|stop. Pids and logs go to $BOOK_SERVERS_DIR (default /tmp/book-servers).
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
DIR="${BOOK_SERVERS_DIR:-/tmp/book-servers}"
GAME_PORT="$(grep '^server=' "$ROOT/src/Assets/Resources/settings.txt" | sed 's/.*://' | tr -d '\r')"
WEB_PORT=9180
FTP_PORT="$(grep '^ftp=' "$ROOT/src/Assets/Resources/settings.txt" | sed 's#.*:\([0-9]*\)/.*#\1#')"
MAIL_PORT="$(grep '^mail=' "$ROOT/src/Assets/Resources/settings.txt" | sed 's/.*://' | tr -d '\r')"
PY=/usr/bin/python3    # Debian's python3, which has Debian's packages
[ -x "$PY" ] || PY=python3

running() { [ -f "$DIR/$1.pid" ] && kill -0 "$(cat "$DIR/$1.pid")" 2>/dev/null; }

wait_port() {
    for i in $(seq 1 100); do
        if (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; then return 0; fi
        sleep 0.2
    done
    echo "port $1 does not answer" >&2
    return 1
}

start() {
    mkdir -p "$DIR"
    if ! running game; then
        dotnet build "$ROOT/stubs/GameServer/GameServer.csproj" -v q -nologo || exit 1
        dotnet "$ROOT/stubs/GameServer/bin/Debug/net10.0/GameServer.dll" "$GAME_PORT" "$DIR/ftp/pic" > "$DIR/game.log" 2>&1 &
        echo $! > "$DIR/game.pid"
    fi
    if ! running www; then
        python3 -m http.server "$WEB_PORT" --bind 127.0.0.1 --directory "$ROOT/stubs/www" > "$DIR/www.log" 2>&1 &
        echo $! > "$DIR/www.pid"
    fi
    if ! running ftp; then
        "$PY" "$ROOT/stubs/ftp.py" "$FTP_PORT" "$DIR/ftp" > "$DIR/ftp.log" 2>&1 &
        echo $! > "$DIR/ftp.pid"
    fi
    if ! running mail; then
        "$PY" -u -m aiosmtpd -n -l "127.0.0.1:$MAIL_PORT" > "$DIR/mail.log" 2>&1 &
        echo $! > "$DIR/mail.pid"
    fi
    wait_port "$GAME_PORT" && wait_port "$WEB_PORT" && wait_port "$FTP_PORT" && wait_port "$MAIL_PORT" || exit 1
    echo "game server 127.0.0.1:$GAME_PORT, web server http://127.0.0.1:$WEB_PORT/, ftp 127.0.0.1:$FTP_PORT, mail 127.0.0.1:$MAIL_PORT (pids in $DIR)"
}

stop() {
    for name in game www ftp mail; do
        if running "$name"; then
            kill "$(cat "$DIR/$name.pid")"
        fi
        rm -f "$DIR/$name.pid"
    done
}

case "$1" in
    start) start ;;
    stop) stop ;;
    *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
