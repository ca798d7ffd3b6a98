#!/bin/bash
# Builds and starts the service on http://127.0.0.1:8088 (nginx in front of fastcgi-mono-server4).
# Working folder: work/ (the XML exports, the import program and its imports.log); output: work/service.log.
# ./start.sh --no-build starts what is built.
set -e
cd "$(dirname "$0")"
[ "$1" = --no-build ] || dotnet build Backend.slnx -v q -nologo
ROOT=$PWD/ServiceCensusCore
WORK=$PWD/work
pkill -f "socket=tcp:127.0.0.1:9000" || true
pkill -f "nginx -c .*/work/nginx.conf" || true
sleep 1
# Mono looks for the import program under its literal name, then starts it from C:/.../MqAccounts.exe.
TOOL="C:/Program Files (x86)/Vector/ConnectTools/MqAccounts.exe"
mkdir -p "$WORK/$(dirname "$TOOL")"
cp stubs/MqAccounts.sh "$WORK/$TOOL"
ln -sf "$TOOL" "$WORK/${TOOL//\//\\}"
cat > "$WORK/nginx.conf" <<CONF
pid $WORK/nginx.pid;
error_log $WORK/nginx.log;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:8088;
        root $ROOT;
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
cd "$WORK"
nohup fastcgi-mono-server4 /applications=/:"$ROOT" /socket=tcp:127.0.0.1:9000 > service.log 2>&1 &
nginx -c "$WORK/nginx.conf"
for i in $(seq 120); do
    curl -sf -o /dev/null http://127.0.0.1:8088/ && break
    sleep 1
done
echo "Listening on http://127.0.0.1:8088/; output in $WORK/service.log"
