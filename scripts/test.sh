#!/usr/bin/env bash
# 构建全部项目并运行全部测试；缺少时安装（apt-get）并在本机回环地址上启动 Redis、PostgreSQL 与 MariaDB。
set -euo pipefail
cd "$(dirname "$0")/.."

missing=()
command -v redis-server >/dev/null || missing+=(redis-server)
command -v pg_ctlcluster >/dev/null && ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1 || missing+=(postgresql)
command -v mariadbd >/dev/null || missing+=(mariadb-server)
if [ ${#missing[@]} -gt 0 ]; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${missing[@]}"
fi

# Redis
redis-cli -h 127.0.0.1 ping >/dev/null 2>&1 || redis-server --bind 127.0.0.1 --port 6379 --daemonize yes
# PostgreSQL（Debian 安装时建立的集群，默认只监听 localhost）
read -r pg_version pg_cluster _ < <(pg_lsclusters -h | head -n 1)
pg_ctlcluster "$pg_version" "$pg_cluster" status >/dev/null 2>&1 || pg_ctlcluster "$pg_version" "$pg_cluster" start
# MariaDB
if ! mariadb-admin ping >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    (mariadbd-safe --bind-address=127.0.0.1 >/dev/null 2>&1 &)
fi
for _ in $(seq 60); do
    redis-cli -h 127.0.0.1 ping >/dev/null 2>&1 && pg_isready -h 127.0.0.1 -q && mariadb-admin ping >/dev/null 2>&1 && break
    sleep 1
done

# 测试库：每次运行重建
runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 <<'SQL'
DROP DATABASE IF EXISTS teltelin;
DO $$ BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'teltelin') THEN CREATE ROLE teltelin LOGIN PASSWORD 'teltelin'; END IF; END $$;
CREATE DATABASE teltelin OWNER teltelin;
SQL
mariadb <<'SQL'
DROP DATABASE IF EXISTS teltelin;
CREATE DATABASE teltelin;
CREATE USER IF NOT EXISTS 'teltelin'@'127.0.0.1' IDENTIFIED BY 'teltelin';
GRANT ALL ON teltelin.* TO 'teltelin'@'127.0.0.1';
SQL

dotnet build TelteLin.slnx
dotnet test TelteLin.slnx --no-build
