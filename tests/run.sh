#!/usr/bin/env bash
# Builds the Security Center and runs its tests: installs what is missing (Mono, Xvfb, PostgreSQL),
# starts PostgreSQL, and runs the xunit tests under Xvfb. Prints "tests: N passed, N failed".
set -u
cd "$(dirname "$0")/.."
missing=""
for package in mono-devel xvfb xauth postgresql; do
    dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null || exit 1
fi
pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start || exit 1
runuser -u postgres -- psql -qc "ALTER USER postgres PASSWORD 'security'" >/dev/null || exit 1
MONO_REGISTRY_PATH=$(mktemp -d)
export MONO_REGISTRY_PATH
log=$(mktemp)
xvfb-run -a dotnet test tests --blame-hang-timeout 120s 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
summary=$(grep -E "(Passed|Failed)! +- " "$log" | tail -n 1)
passed=$(echo "$summary" | sed -n 's/.*Passed: *\([0-9]*\).*/\1/p')
failed=$(echo "$summary" | sed -n 's/.*Failed: *\([0-9]*\).*/\1/p')
echo "tests: ${passed:-0} passed, ${failed:-0} failed"
rm -rf "$MONO_REGISTRY_PATH" "$log"
exit "$status"
