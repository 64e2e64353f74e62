#!/usr/bin/env bash
# Serves a web root with fastcgi-mono-server4 behind nginx, both bound to 127.0.0.1, until stopped:
#   bash host.sh WEB_ROOT HTTP_PORT FASTCGI_PORT
set -euo pipefail
root=$(cd "$1" && pwd) http=$2 fcgi=$3
run=$(mktemp -d /tmp/brate-host.XXXXXX)
mkdir -p "$run/tmp"
cat >"$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
  access_log off;
  client_body_temp_path $run/tmp/body; fastcgi_temp_path $run/tmp/fastcgi; proxy_temp_path $run/tmp/proxy;
  uwsgi_temp_path $run/tmp/uwsgi; scgi_temp_path $run/tmp/scgi;
  server {
    listen 127.0.0.1:$http;
    root $root;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:$fcgi;
    }
  }
}
CONF
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$run"' EXIT
MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$root" /socket=tcp:127.0.0.1:"$fcgi" >"$run/fastcgi.log" 2>&1 &
nginx -c "$run/nginx.conf" &
wait
