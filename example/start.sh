#!/bin/bash
# Starts the example: builds the library, puts it and the repository stand-in into example/bin,
# and serves example/ with fastcgi-mono-server4 behind nginx, both on 127.0.0.1.
# PORT (default 8080) is nginx's port; fastcgi-mono-server4 listens on PORT+1.
set -e
cd "$(dirname "$0")"
PORT=${PORT:-8080}
FASTCGI_PORT=$((PORT + 1))
RUN=${TMPDIR:-/tmp}/webcontrols-example-$PORT
dotnet build ../src/WebControls.csproj -nologo -v q -o bin
mkdir -p "$RUN"
cat > "$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/error.log;
events {}
http {
  access_log off;
  client_body_temp_path $RUN/body;
  fastcgi_temp_path $RUN/fastcgi;
  proxy_temp_path $RUN/proxy;
  uwsgi_temp_path $RUN/uwsgi;
  scgi_temp_path $RUN/scgi;
  server {
    listen 127.0.0.1:$PORT;
    root $PWD;
    index Default.aspx;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_index Default.aspx;
      fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
    }
  }
}
CONF
fastcgi-mono-server4 /applications=/:"$PWD"/ /socket=tcp:127.0.0.1:$FASTCGI_PORT &
FASTCGI=$!
nginx -c "$RUN/nginx.conf" &
NGINX=$!
trap 'kill $FASTCGI $NGINX 2>/dev/null' EXIT
echo "The example runs at http://127.0.0.1:$PORT/Default.aspx"
wait
