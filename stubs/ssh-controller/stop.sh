#!/usr/bin/env bash
# Stops the SSH and FTP stand-ins that start.sh beside this started (the run named by
# SOLSAREL_CONTROLLER_RUN_DIR, or the folder given), and removes the run's user and folder.
set -u
run="${1:-${SOLSAREL_CONTROLLER_RUN_DIR:-}}"
case "$run" in
    /var/lib/solsarel-controller.*) ;;
    *) echo "ssh-controller: no run folder to stop" >&2; exit 1 ;;
esac
for pidfile in "$run/sshd.pid" "$run/vsftpd.pid"; do
    [ -f "$pidfile" ] && kill "$(cat "$pidfile")" 2> /dev/null
done
if [ -f "$run/user" ]; then
    user=$(cat "$run/user")
    # Only the user that start.sh made for this run.
    [ "$(getent passwd "$user" | cut -d: -f5)" = "solsarel controller stand-in" ] && userdel "$user"
fi
rm -rf "$run"
