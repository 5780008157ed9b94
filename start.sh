#!/usr/bin/env bash
# Builds the service and serves it at http://127.0.0.1:8080/FileTranfer until stopped (Ctrl-C).
# Azurite stands in for Azure Blob Storage, fastcgi-mono-server4 behind nginx for IIS; all listen on 127.0.0.1 only.
set -eu
root=$(cd "$(dirname "$0")" && pwd)
dotnet build "$root/src/Service/Service.csproj" -nologo -v q
run=$(mktemp -d)
pids=()
stop() {
    kill "${pids[@]}" 2>/dev/null || true
    # Azurite can stay up after it has closed; a second signal ends it.
    for i in 1 2 3 4 5; do kill -0 "${pids[@]}" 2>/dev/null || break; sleep 1; done
    kill "${pids[@]}" 2>/dev/null || true
    wait "${pids[@]}" 2>/dev/null || true
    rm -rf "$run"
}
trap stop EXIT
trap 'exit 0' INT TERM
cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
    access_log $run/access.log;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    proxy_temp_path $run/proxy;
    scgi_temp_path $run/scgi;
    uwsgi_temp_path $run/uwsgi;
    server {
        listen 127.0.0.1:8080;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF
azurite-blob --blobHost 127.0.0.1 --blobPort 10000 --skipApiVersionCheck --silent -l "$run/azurite" &
pids+=($!)
fastcgi-mono-server4 /applications=/:"$root/src/Service" /socket=tcp:127.0.0.1:9000 &
pids+=($!)
nginx -e "$run/error.log" -c "$run/nginx.conf" -g 'daemon off;' &
pids+=($!)
echo "Serving http://127.0.0.1:8080/FileTranfer (Ctrl-C stops)"
wait
