#!/bin/sh
# Starts what the API needs on this machine (PostgreSQL, OpenLDAP, the stand-ins under stubs/), then
# the API on http://127.0.0.1:5000.
# "./start.sh db" only installs, starts and prepares PostgreSQL and OpenLDAP (the tests need no more).
set -e
cd "$(dirname "$0")"
command -v pg_ctlcluster >/dev/null || { apt-get update && apt-get install -y postgresql; }
pg_lsclusters -h | while read version cluster rest; do pg_ctlcluster "$version" "$cluster" start >/dev/null 2>&1 3>&- 4>&- 5>&- 6>&- 7>&- 8>&- 9>&- || true; done
psql_admin() { su postgres -c "psql -qtAc \"$1\""; }
[ "$(psql_admin "select 1 from pg_roles where rolname = 'melsanix'")" = 1 ] || psql_admin "create role melsanix login createdb password 'melsanix'"
[ "$(psql_admin "select 1 from pg_database where datname = 'admp'")" = 1 ] || psql_admin "create database admp owner melsanix"
[ -x /usr/sbin/slapd ] || { apt-get update && echo "slapd slapd/no_configuration boolean true" | debconf-set-selections && DEBIAN_FRONTEND=noninteractive apt-get install -y slapd; }
# The directory domain "localhost" (ldap/), loaded afresh whenever its slapd is not running; slapd
# and PostgreSQL run on without the descriptors (3-9) that may hold a caller's lock.
pgrep -x slapd >/dev/null || { rm -rf /tmp/melsanix-ldap && mkdir /tmp/melsanix-ldap && slapadd -f ldap/slapd.conf -l ldap/domain.ldif && slapd -f ldap/slapd.conf -h ldap://localhost/ 3>&- 4>&- 5>&- 6>&- 7>&- 8>&- 9>&-; }
[ "$1" = db ] && exit 0
# The KVM viewer stand-in, in the folder AppSettings:Filepath names (kvmhandler beneath it), and the
# build version, in the folder AppSettings:WindowsScriptFilepath names.
mkdir -p /var/lib/melsanix/downloads/kvmhandler && cp stubs/kvmviewer/KVMViewer.exe /var/lib/melsanix/downloads/kvmhandler/
mkdir -p /var/lib/melsanix/scripts && cp src/Scripts/build-version.txt /var/lib/melsanix/scripts/
dotnet run --project stubs/agent &
exec dotnet run --project src --urls http://127.0.0.1:5000
