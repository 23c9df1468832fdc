#!/bin/bash
# bash run.sh: installs what is missing, starts PostgreSQL, builds and runs the tests.
set -e
cd "$(dirname "$0")"

packages="mono-complete postgresql"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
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
