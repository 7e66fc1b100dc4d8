#!/usr/bin/env bash
# Starts, in the background, the loopback servers that the tests and the README's run commands use:
#   FTP           127.0.0.1:2121  user lorronex / secret, root $LORRONEX_FTP_ROOT
#   explicit FTPS 127.0.0.1:2990  user lorronex / secret, root $LORRONEX_FTPS_ROOT; its certificate
#                                 (for 127.0.0.1) is made here and added to Mono's trusted roots
#   SFTP          127.0.0.1:2222  user lorronexsftp / secret (a system user), home $LORRONEX_SFTP_ROOT
# and prints those variables as shell exports. stop.sh stops them. The SFTP user and sshd need root
# (sudo is used when not root).
set -eu
here=$(cd "$(dirname "$0")" && pwd)
state=${LORRONEX_SERVERS:-/tmp/lorronex-servers}
sudo=""; [ "$(id -u)" -eq 0 ] || sudo="sudo"
bash "$here/stop.sh"
mkdir -p "$state/ftp" "$state/ftps"

if [ ! -f "$state/ftps.pem" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj "/CN=127.0.0.1" \
    -addext "subjectAltName=IP:127.0.0.1" -addext "basicConstraints=critical,CA:TRUE" \
    -keyout "$state/ftps.key" -out "$state/ftps.crt" 2>/dev/null
  cat "$state/ftps.key" "$state/ftps.crt" > "$state/ftps.pem"
  cert-sync --user "$state/ftps.crt" >/dev/null
fi
/usr/bin/python3 "$here/ftpd.py" --port 2121 --root "$state/ftp" --user lorronex --password secret \
  >"$state/ftp.log" 2>&1 &
echo $! > "$state/ftp.pid"
/usr/bin/python3 "$here/ftpd.py" --port 2990 --root "$state/ftps" --user lorronex --password secret \
  --cert "$state/ftps.pem" >"$state/ftps.log" 2>&1 &
echo $! > "$state/ftps.pid"

sftp_home=/home/lorronexsftp
id lorronexsftp >/dev/null 2>&1 || $sudo useradd -m -d "$sftp_home" -s /bin/sh lorronexsftp
echo "lorronexsftp:secret" | $sudo chpasswd
[ -f "$state/ssh_host_ed25519_key" ] || ssh-keygen -q -t ed25519 -N "" -f "$state/ssh_host_ed25519_key"
cat > "$state/sshd_config" <<CONFIG
Port 2222
ListenAddress 127.0.0.1
HostKey $state/ssh_host_ed25519_key
PidFile $state/sshd.pid
PasswordAuthentication yes
KbdInteractiveAuthentication no
UsePAM no
AllowUsers lorronexsftp
Subsystem sftp internal-sftp
CONFIG
$sudo mkdir -p /run/sshd
$sudo /usr/sbin/sshd -f "$state/sshd_config" -E "$state/sshd.log"

for port in 2121 2990 2222; do
  for _ in $(seq 50); do (echo >"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.2; done
done
echo "export LORRONEX_FTP_ROOT=$state/ftp LORRONEX_FTPS_ROOT=$state/ftps LORRONEX_SFTP_ROOT=$sftp_home"
