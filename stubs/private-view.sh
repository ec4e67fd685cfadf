#!/bin/bash
# Runs a command in a private view of the system (as root, in a private mount namespace), so the
# Wi-Fi code's fixed system paths and tools reach stand-ins and this machine is never touched:
# /etc/wpa_supplicant, /lib/systemd/network, /run/systemd/netif, /var/log and /dev/shm are folders under SCRATCH,
# /sbin/wpa_cli, systemctl, networkctl and timedatectl are the scripts in stubs/bin (their state goes to
# SCRATCH/state), and the public hosts the code pings resolve to 127.0.0.1. With --net it also
# runs in a private network namespace holding only lo and two stand-in links eth0 and wlan0 (for
# a machine without Wi-Fi); everything the command talks to must then be started inside the view
# too.
# Usage: stubs/private-view.sh [--net] SCRATCH COMMAND [ARGS...]
set -e
if [ "$PRIVATE_VIEW" != 1 ]; then
    net=; [ "$1" = --net ] && { net=--net; shift; }
    exec unshare --mount --propagation private $net env PRIVATE_VIEW=1 PRIVATE_VIEW_NET=${net:+1} "$0" "$@"
fi
bin=$(cd "$(dirname "$0")/bin" && pwd)
scratch=$(realpath -m "$1"); shift
export STUB_STATE_DIR="$scratch/state"
mkdir -p "$scratch/wpa_supplicant" "$scratch/network" "$scratch/netif" "$scratch/log" "$scratch/shm" "$STUB_STATE_DIR/units" "$scratch/.layers"
mount -t tmpfs tmpfs "$scratch/.layers"

if [ "$PRIVATE_VIEW_NET" = 1 ]; then
    ip link set lo up
    for link in eth0 wlan0; do ip link add "$link" type bridge; ip link set "$link" up; done
    mount -t sysfs sysfs /sys
fi

# A folder missing here gets a private overlay (its sub-mounts put back), so a mount point can be made in it.
overlay() {
    local layer="$scratch/.layers/$(echo "$1" | tr / _)"
    [ -d "$layer" ] && return
    mkdir -p "$layer/upper" "$layer/work" "$layer/lower"
    mount --rbind "$1" "$layer/lower"
    local submounts; submounts=$(awk -v d="$1/" 'index($2, d) == 1 { print $2 }' /proc/self/mounts)
    mount -t overlay overlay -o "lowerdir=$1,upperdir=$layer/upper,workdir=$layer/work" "$1"
    for m in $submounts; do mount --bind "$layer/lower/${m#$1/}" "$m"; done
}
# place SOURCE TARGET: shows SOURCE at TARGET.
place() {
    local target; target=$(realpath -m "$2")
    if [ ! -e "$target" ]; then
        overlay "$(dirname "$target")"
        if [ -d "$1" ]; then mkdir "$target"; else touch "$target"; fi
    fi
    mount --bind "$1" "$target"
}

place "$scratch/wpa_supplicant" /etc/wpa_supplicant
place "$scratch/network" /lib/systemd/network
place "$scratch/netif" /run/systemd/netif
place "$scratch/log" /var/log
place "$scratch/shm" /dev/shm
place "$bin/wpa_cli" /sbin/wpa_cli
for tool in systemctl networkctl timedatectl; do
    place "$bin/$tool" "$(command -v $tool || echo /usr/bin/$tool)"
done
# DorreNex's package updater.
overlay /usr/share
mkdir -p /usr/share/welneren/updater && touch /usr/share/welneren/updater/net-updater
place "$bin/net-updater" /usr/share/welneren/updater/net-updater
# The public hosts the code pings for internet time and reachability resolve to this machine,
# where nothing answers, so no traffic leaves it.
{ cat /etc/hosts; echo "127.0.0.1 google.com cms.device-platform.example"; } > "$scratch/hosts"
place "$scratch/hosts" /etc/hosts

# As a device starts, when the scratch folder is new: the supplicant running, its files there.
[ -e "$STUB_STATE_DIR/units/wpa_supplicant@wlan0" ] || echo active > "$STUB_STATE_DIR/units/wpa_supplicant@wlan0"
wlan=$(ls /sys/class/net | grep wlan | head -n 1 || true)
for file in "wpa_supplicant-$wlan.conf" "wpa_supplicant-$wlan.conf-hotspot"; do
    [ -e "/etc/wpa_supplicant/$file" ] || echo "ctrl_interface=DIR=/run/wpa_supplicant GROUP=root" > "/etc/wpa_supplicant/$file"
done

exec "$@"
