#!/usr/bin/env bash
# Builds and runs the tests (as root) against an FTP, an SFTP and an SMTP server that it starts on 127.0.0.1
# and stops afterwards. Given arguments, it runs them as a command instead of the tests while the servers are up.
set -u
cd "$(dirname "$0")/.."

Missing=""
for Package in python3-pyftpdlib openssh-server python3-aiosmtpd
do
    dpkg -s $Package >/dev/null 2>&1 || Missing="$Missing $Package"
done
if [ -n "$Missing" ]
then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $Missing >/dev/null || exit 1
fi
id galnotia >/dev/null 2>&1 || { useradd -m galnotia && echo galnotia:galnotia | chpasswd; } || exit 1

Tmp=$(mktemp -d)
chmod 1777 "$Tmp"
mkdir -p "$Tmp/ftp" /run/sshd
ssh-keygen -q -t ed25519 -N '' -f "$Tmp/hostkey"

/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -w -d "$Tmp/ftp" -u galnotia -P galnotia >>"$Tmp/servers.log" 2>&1 &
Pids="$!"
/usr/sbin/sshd -D -e -f /dev/null -p 2222 -h "$Tmp/hostkey" -o ListenAddress=127.0.0.1 -o PidFile=none -o "Subsystem sftp internal-sftp" >>"$Tmp/servers.log" 2>&1 &
Pids="$Pids $!"
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$Tmp/mail" >>"$Tmp/servers.log" 2>&1 &
Pids="$Pids $!"
trap 'kill $Pids 2>/dev/null; wait $Pids 2>/dev/null; rm -rf "$Tmp"' EXIT

for Port in 2121 2222 2525
do
    for Try in $(seq 50)
    do
        (exec 3<>/dev/tcp/127.0.0.1/$Port) 2>/dev/null && continue 2
        sleep 0.2
    done
    cat "$Tmp/servers.log"
    exit 1
done

export TEST_MAILDIR="$Tmp/mail"
if [ $# -gt 0 ]
then
    "$@"
else
    TMPDIR="$Tmp" dotnet test tests
fi
