#!/bin/bash
# Builds the web client and serves it on 127.0.0.1 under the virtual directory /WebClient/: Mono's
# FastCGI server runs the site from web/ (markup and bin/), nginx in front of it.
# Ports: WEB_PORT (8090) and FASTCGI_PORT (9090).
# Stop with: kill $(cat /tmp/webclient-8090/fastcgi.pid) $(cat /tmp/webclient-8090/nginx.pid)
set -e
here="$(cd "$(dirname "$0")" && pwd)"
web_port="${WEB_PORT:-8090}"
fcgi_port="${FASTCGI_PORT:-9090}"
run=/tmp/webclient-$web_port
mkdir -p "$run"

dotnet build "$here/Connectivity.WebClient.csproj" -nologo -v q -clp:ErrorsOnly

cat > "$run/nginx.conf" <<CONF
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
  access_log off;
  client_max_body_size 100m;
  client_body_temp_path $run/body;
  fastcgi_temp_path $run/fastcgi;
  proxy_temp_path $run/proxy;
  uwsgi_temp_path $run/uwsgi;
  scgi_temp_path $run/scgi;
  # Mono's FastCGI server now and then ends a request without an answer (mostly the one after a
  # post that redirected: the post's thread abort reaches it); a request that may be repeated
  # (GET, HEAD) is then asked again, of the same server listed more than once.
  upstream webclient {
    server 127.0.0.1:$fcgi_port max_fails=0;
    server 127.0.0.1:$fcgi_port max_fails=0;
    server 127.0.0.1:$fcgi_port max_fails=0;
  }
  server {
    listen 127.0.0.1:$web_port;
    # The code writes these pages' names in lower case too; the files have one spelling only, as
    # Mono compiles a folder's pages together and two files would give one class name twice.
    rewrite ^/WebClient/login\.aspx\$ /WebClient/Login.aspx last;
    rewrite ^/WebClient/fileslist\.aspx\$ /WebClient/FilesList.aspx last;
    rewrite ^/WebClient/itemslist\.aspx\$ /WebClient/ItemsList.aspx last;
    location /WebClient/ {
      alias $here/web/;
      index default.aspx;
      fastcgi_pass webclient;
      fastcgi_next_upstream error invalid_header;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$request_filename;
    }
  }
}
CONF

nohup fastcgi-mono-server4 /applications=/WebClient:"$here/web/" /socket=tcp:127.0.0.1:$fcgi_port \
    > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
nginx -c "$run/nginx.conf"
echo "http://127.0.0.1:$web_port/WebClient/"
