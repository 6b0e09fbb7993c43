#!/bin/sh
# Stands in for Google's browser sign-in: stores, in the plug-in's token folder, the token a finished sign-in leaves
# for a user key (the Google timeline's CalendarKey), so the real Google.Apis.Auth broker finds it and opens no
# browser. The token only opens the local calendar server replacement (stubs/Google.Apis.Calendar.v3).
# Usage: sign-in.sh token-folder user-key
set -e
mkdir -p "$1"
now=$(date -u +%Y-%m-%dT%H:%M:%SZ)
printf '{"access_token":"local-sign-in","token_type":"Bearer","expires_in":3600,"refresh_token":"local-sign-in","Issued":"%s","IssuedUtc":"%s"}' \
  "$now" "$now" > "$1/Google.Apis.Auth.OAuth2.Responses.TokenResponse-$2"
