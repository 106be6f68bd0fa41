#!/usr/bin/env bash
# Stand-in for the servers that the domain scan reaches (two DNS-over-HTTPS resolvers and the
# scanned sites), for machines that can't reach them. Needs root, python3, openssl and Mono.
#   doh.sh start   makes a throwaway CA and a certificate for every name of domains.json, has Mono
#                  trust the CA (cert-sync --user), maps the names in /etc/hosts, starts
#                  dohserver.py in the background and waits until it answers
#   doh.sh stop    stops it
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
run=${TMPDIR:-/tmp}/zenvovan-doh

stop()
{
    if [ -f "$run/pid" ]; then kill "$(cat "$run/pid")" 2>/dev/null || true; rm -f "$run/pid"; fi
}

case "${1:-start}" in
    stop) stop; exit 0 ;;
    start) stop ;;
    *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac

# Earlier throwaway CAs leave Mono's trust stores (the legacy one and BTLS's, by subject hash).
for h in $(certmgr -list -c Trust | awk '/Subject Name:/ { s = /CN=ZenvoVan stub CA/ } /Unique Hash:/ && s { print $3 }'); do
    certmgr -del -c Trust "$h" >/dev/null
done
if [ -f "$run/ca.crt" ]; then
    rm -f "${XDG_CONFIG_HOME:-$HOME/.config}/.mono/new-certs/Trust/$(openssl x509 -in "$run/ca.crt" -noout -subject_hash).0"
fi
rm -rf "$run"
mkdir -m 700 -p "$run"
python3 "$here/dohserver.py" --hosts > "$run/hosts"

# The names are mapped in one block of /etc/hosts, replaced on every start.
{ grep -v ' # zenvovan-doh$' /etc/hosts || true; sed 's/$/ # zenvovan-doh/' "$run/hosts"; } > "$run/etc-hosts"
cat "$run/etc-hosts" > /etc/hosts

san=$(awk '$1 == "127.0.0.1" { printf "%sDNS:%s", (n++ ? "," : ""), $2 }' "$run/hosts")
openssl req -x509 -newkey rsa:2048 -nodes -days 7 -subj "/CN=ZenvoVan stub CA $(date +%s%N)" \
    -keyout "$run/ca.key" -out "$run/ca.crt" 2>/dev/null
openssl req -newkey rsa:2048 -nodes -subj "/CN=zenvovan-doh" -keyout "$run/server.key" -out "$run/server.csr" 2>/dev/null
printf 'subjectAltName=%s\nextendedKeyUsage=serverAuth\n' "$san" > "$run/ext"
openssl x509 -req -in "$run/server.csr" -CA "$run/ca.crt" -CAkey "$run/ca.key" -CAcreateserial -days 7 \
    -extfile "$run/ext" -out "$run/server.crt" 2>/dev/null
cert-sync --quiet --user "$run/ca.crt" >/dev/null

nohup python3 "$here/dohserver.py" "$run/server.crt" "$run/server.key" > "$run/log" 2>&1 &
echo $! > "$run/pid"
for _ in $(seq 50); do
    if (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null; then echo "doh stand-in: running"; exit 0; fi
    sleep 0.2
done
cat "$run/log" >&2
echo "doh stand-in: did not start" >&2
exit 1
