#!/bin/bash
# bash run.sh: installs what is missing, starts PostgreSQL, builds and runs the tests.
set -e
cd "$(dirname "$0")"

packages="mono-complete postgresql locales"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
fi
# The console programs run under cs_CZ.UTF-8.
if ! locale -a | grep -qx cs_CZ.utf8; then
    sed -i 's/^# *cs_CZ.UTF-8 UTF-8/cs_CZ.UTF-8 UTF-8/' /etc/locale.gen
    locale-gen
fi

service postgresql start
runuser -u postgres -- psql -q <<'SQL'
DO $$ BEGIN
  IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'personalfinance') THEN
    CREATE ROLE personalfinance LOGIN CREATEDB PASSWORD 'personalfinance';
  END IF;
END $$;
SQL

dotnet build PersonalFinance.slnx
dotnet test PersonalFinance.slnx --no-build
