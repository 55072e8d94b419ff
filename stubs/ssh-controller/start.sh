#!/usr/bin/env bash
# Starts the stand-ins for the controller's SSH, SFTP and FTP access (the controller is a device,
# not rebuilt), on 127.0.0.1 only, for the tests of 012 (update tool), 019 (RemoteMachine) and
# 002 (RemoteFileService):
# - Debian's openssh-server on a free port, for a user with a password that this run makes. The
#   user is shut in a root folder of the run (sshd's ChrootDirectory), which is the controller's
#   file system: /tmp, /opt, /etc/linuxcnc, /flash, /home/..., and /var/lib/controller, where the
#   plain stand-in commands of commands/ (first on PATH there) keep the device's state. Dash is the
#   shell, busybox gives the everyday commands. Nothing run over SSH or SFTP reaches this machine's
#   files, clock, packages or services.
# - Debian's vsftpd on a free port: anonymous FTP with upload and delete in one folder of the run,
#   the controller's file service.
# Installs what is missing with apt-get. Needs root.
#
# Source it to have the settings exported (". stubs/ssh-controller/start.sh"), or run it and eval
# what it prints (eval "$(bash stubs/ssh-controller/start.sh)"). The settings:
#   SOLSAREL_CONTROLLER_SSH_HOST, _PORT, _USER, _PASSWORD  the SSH/SFTP login
#   SOLSAREL_CONTROLLER_FTP_URI                            ftp://127.0.0.1:PORT/files
#   SOLSAREL_CONTROLLER_RUN_DIR                            the run's folder (logs, root, pids)
# stop.sh beside this stops both servers and removes the run's user and folder.

if (return 0 2>/dev/null); then
    # Sourced: run as a child and export what it prints.
    _ssh_controller_out=$(bash "${BASH_SOURCE[0]}") || return 1
    eval "$_ssh_controller_out"
    unset _ssh_controller_out
    return 0
fi

set -euo pipefail
here=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
say() { echo "ssh-controller: $*" >&2; }

[ "$(id -u)" = 0 ] || { say "must run as root (it adds a user and starts sshd)"; exit 1; }

missing=()
[ -x /usr/sbin/sshd ] || missing+=(openssh-server)
[ -x /usr/sbin/vsftpd ] || missing+=(vsftpd)
dpkg -s busybox-static > /dev/null 2>&1 || missing+=(busybox-static)
if [ ${#missing[@]} -gt 0 ]; then
    say "installing ${missing[*]}"
    # The packages' own services are not started: these servers run with the run's settings.
    own_policy=
    if [ ! -e /usr/sbin/policy-rc.d ]; then
        printf '#!/bin/sh\nexit 101\n' > /usr/sbin/policy-rc.d
        chmod 755 /usr/sbin/policy-rc.d
        own_policy=1
    fi
    apt-get update -qq >&2
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends "${missing[@]}" >&2
    if [ -n "$own_policy" ]; then rm -f /usr/sbin/policy-rc.d; fi
fi

# A port of 127.0.0.1 that nothing listens on.
free_port() {
    local port
    for _ in $(seq 1 100); do
        port=$((30000 + RANDOM % 20000))
        if ! (exec 3<> "/dev/tcp/127.0.0.1/$port") 2> /dev/null; then
            echo "$port"
            return 0
        fi
    done
    say "no free port found"
    return 1
}

wait_port() {
    for _ in $(seq 1 100); do
        (exec 3<> "/dev/tcp/127.0.0.1/$1") 2> /dev/null && return 0
        sleep 0.1
    done
    say "$2 did not start listening on 127.0.0.1:$1"
    return 1
}

# Every folder above a chroot must belong to root and be writable by no one else.
run=$(mktemp -d /var/lib/solsarel-controller.XXXXXX)
chmod 755 "$run"
root="$run/root"

user="upd$(od -An -N4 -tx1 /dev/urandom | tr -d ' \n')"
password=$(od -An -N15 -tx1 /dev/urandom | tr -d ' \n')
# The home is the one the update tool writes to; it exists inside the root only.
useradd -M -d /home/updateuser -s /bin/sh -c "solsarel controller stand-in" "$user"
echo "$user:$password" | chpasswd
echo "$user" > "$run/user"

# The controller's file system.
mkdir -p "$root"/{bin,standin,dev,tmp,var/lib/controller,opt/scripts/boot,etc/linuxcnc,etc/udev/rules.d} \
    "$root"/{flash,home/updateuser,home/mdadmn/machinekit/etc/linuxcnc,home/svcuser} \
    "$root"/sys/kernel/config/device-tree/overlays
# The shell is dash (with its libraries), since busybox's own shell runs its applets before
# anything on PATH and so past the stand-ins; busybox gives the everyday commands.
cp /bin/dash "$root/bin/sh"
for lib in $(ldd /bin/dash | grep -o '/[^ ]*'); do
    mkdir -p "$root$(dirname "$lib")"
    cp -L "$lib" "$root$lib"
done
cp /bin/busybox "$root/bin/busybox"
for applet in $(/bin/busybox --list); do
    [ -e "$root/bin/$applet" ] || ln -s busybox "$root/bin/$applet"
done
cp "$here"/commands/* "$root/standin/"
chmod 755 "$root"/standin/*
mknod -m 666 "$root/dev/null" c 1 3
chmod 1777 "$root/tmp"
chown -R "$user:" "$root"/{var/lib/controller,opt,etc/linuxcnc,etc/udev,flash,home,sys}

ssh_port=$(free_port)
ssh-keygen -q -t ed25519 -N '' -f "$run/ssh_host_ed25519_key"
cat > "$run/sshd_config" <<EOF
Port $ssh_port
ListenAddress 127.0.0.1
HostKey $run/ssh_host_ed25519_key
PidFile $run/sshd.pid
UsePAM no
PasswordAuthentication yes
KbdInteractiveAuthentication no
PubkeyAuthentication no
PermitRootLogin no
AllowUsers $user
ChrootDirectory $root
SetEnv PATH=/standin:/bin
Subsystem sftp internal-sftp
UseDNS no
PrintMotd no
MaxStartups 100
MaxSessions 50
EOF
mkdir -p /run/sshd
/usr/sbin/sshd -t -f "$run/sshd_config"
/usr/sbin/sshd -f "$run/sshd_config" -E "$run/sshd.log"
wait_port "$ssh_port" sshd

ftp_port=$(free_port)
mkdir -p "$run/ftp/files" "$run/ftp-empty"
chown ftp: "$run/ftp/files"
cat > "$run/vsftpd.conf" <<EOF
listen=YES
listen_ipv6=NO
listen_address=127.0.0.1
listen_port=$ftp_port
background=NO
anonymous_enable=YES
no_anon_password=YES
local_enable=NO
write_enable=YES
anon_upload_enable=YES
anon_mkdir_write_enable=YES
anon_other_write_enable=YES
anon_umask=022
anon_root=$run/ftp
ftp_username=ftp
pasv_enable=YES
pasv_address=127.0.0.1
connect_from_port_20=NO
secure_chroot_dir=$run/ftp-empty
seccomp_sandbox=NO
isolate=NO
isolate_network=NO
xferlog_enable=YES
vsftpd_log_file=$run/vsftpd.log
EOF
setsid /usr/sbin/vsftpd "$run/vsftpd.conf" > "$run/vsftpd.out" 2>&1 < /dev/null &
echo $! > "$run/vsftpd.pid"
wait_port "$ftp_port" vsftpd

cat <<EOF | tee "$run/env"
export SOLSAREL_CONTROLLER_SSH_HOST=127.0.0.1
export SOLSAREL_CONTROLLER_SSH_PORT=$ssh_port
export SOLSAREL_CONTROLLER_SSH_USER=$user
export SOLSAREL_CONTROLLER_SSH_PASSWORD=$password
export SOLSAREL_CONTROLLER_FTP_URI=ftp://127.0.0.1:$ftp_port/files
export SOLSAREL_CONTROLLER_RUN_DIR=$run
EOF
say "SSH/SFTP on 127.0.0.1:$ssh_port (user $user), FTP on 127.0.0.1:$ftp_port, run folder $run"
