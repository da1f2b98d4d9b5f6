#!/usr/bin/env bash
# Starts the program with its stand-ins: stubs/start.sh FOLDER... (each folder holds .eml files).
# It builds src/, starts the sign-in stand-in (stubs/signin), runs a copy of the build whose
# settings point at it, and stops the stand-in when the window closes. The mailboxes of the
# EWS stand-in are kept under $EWS_MAILBOX_ROOT (else "ews-mailboxes" in the temp folder).
# SIGNIN_USER, MAILBOXES and TOKEN_LIFETIME (seconds) may be set.
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$top/src/PeldeLix.csproj" -nologo -v quiet
app=$(mktemp -d)
trap 'rm -rf "$app"' EXIT
cp -r "$top/src/bin/Debug/net48/." "$app"
user=${SIGNIN_USER:-admin@contoso.com}
cat > "$app/PeldeLix.exe.config" <<CONFIG
<?xml version="1.0" encoding="utf-8"?>
<configuration>
  <appSettings>
    <add key="ClientId" value="11111111-2222-3333-4444-555555555555" />
    <add key="TenantId" value="" />
    <add key="Authority" value="https://127.0.0.1:${SIGNIN_PORT:-44300}/" />
    <add key="Mailboxes" value="${MAILBOXES:-alice@contoso.com,bob@contoso.com,$user}" />
    <add key="DefaultUser" value="$user" />
  </appSettings>
</configuration>
CONFIG
SIGNIN_USER=$user "$top/stubs/signin/signin.sh" run mono "$app/PeldeLix.exe" "$@"
