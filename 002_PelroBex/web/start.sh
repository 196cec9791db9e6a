#!/usr/bin/env bash
# Starts this web application on 127.0.0.1: fastcgi-mono-server4 on 18490 behind nginx on 18480,
# nginx also standing in for forums.partner.example on 127.0.0.1:80 (a hosts entry names it), and
# a local SMTP server (aiosmtpd) on 127.0.0.1:25 writing to run/mail. Stop with: start.sh stop
set -e
cd "$(dirname "$0")"
web="$(pwd)"
mkdir -p run run/mail/tmp run/mail/new run/mail/cur
if [ "${1:-}" = "stop" ]; then
  [ -f run/nginx.pid ] && kill "$(cat run/nginx.pid)" 2>/dev/null || true
  pkill -f "fastcgi-mono-server4.*$web" 2>/dev/null || true
  pkill -f "aiosmtpd.*run/mail" 2>/dev/null || true
  exit 0
fi
grep -q "forums.partner.example" /etc/hosts || echo "127.0.0.1 forums.partner.example" >> /etc/hosts
sed "s#@WEB@#$web#g" nginx.conf > run/nginx.conf
nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox "$web/run/mail" > run/smtp.log 2>&1 &
MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$web"/ /socket=tcp:127.0.0.1:18490 > run/fastcgi.log 2>&1 &
nginx -c "$web/run/nginx.conf"
for i in $(seq 1 60); do curl -sf -o /dev/null -m 10 http://127.0.0.1:18480/notfound.aspx && exit 0; sleep 1; done
echo "the web application did not answer" >&2; exit 1
