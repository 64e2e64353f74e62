#!/usr/bin/env bash
# Starts the program: MariaDB with the stand-in ERP schema (database $DB_NAME), the build, and the web
# root served on http://127.0.0.1:8080 by fastcgi-mono-server4 and nginx. Stop it with Ctrl-C.
set -euo pipefail
cd "$(dirname "$0")"
export DB_PORT=${DB_PORT:-3306} DB_USER=${DB_USER:-brate} DB_PASSWORD=${DB_PASSWORD:-brate}
DB_NAME=${DB_NAME:-erp}
bash setup.sh
db() { mariadb -h127.0.0.1 -P"$DB_PORT" -u"$DB_USER" -p"$DB_PASSWORD" "$@"; }
if ! db -e "select 1 from $DB_NAME.pcclient limit 1" >/dev/null 2>&1; then
  db -e "CREATE DATABASE IF NOT EXISTS $DB_NAME"
  db "$DB_NAME" < stubs/erp-schema.sql
fi
dotnet build src/BrateVel.csproj -nologo -v q
cat <<MSG
Service:            http://127.0.0.1:8080/BrateVel.asmx
Configuration page: http://127.0.0.1:8080/_Configuracao.aspx
  Endereço 127.0.0.1 · Porta $DB_PORT · Serviço $DB_NAME · Usuário $DB_USER · Senha $DB_PASSWORD · Divisor ,
MSG
exec bash host.sh src 8080 9000
