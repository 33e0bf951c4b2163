#!/bin/bash
# Stands in for the service's configuration dashboard (not in this repository), which configures the
# service before a run. Usage: bash stubs/setup.sh <run folder> (LDAP_PORT, default 3890, picks the port).
# It registers the event-log source, copies the sample mailbox store (stubs/sample/store) into the run
# folder, writes the service account and domain-controller credentials for the advapi32 stand-in, writes
# the Config rows (ConfigProvider, Settings, FileTypeSettings, SelectedExtensions) and the mailbox list
# (State.UserAccount), starts the LDAP stand-in (stubs/LdapDirectory) and prints the environment to export.
# The databases are where Connection.cs opens them, under Mono's CommonApplicationData (/usr/share).
set -e
repo=$(cd "$(dirname "$0")/.." && pwd)
mkdir -p "$1"
run=$(cd "$1" && pwd)
port=${LDAP_PORT:-3890}
common=/usr/share
bin=$repo/BellaLixService/bin/Debug
user=svc@example.local
password=Sample-Pass1

# 1. The event-log source SvcThreadWorker checks (Mono's local event log: a folder per source).
mkdir -p "$run/eventlog/Application/NXPowerLite for Microsoft Exchange"

# 2. The mailbox store: the sample (copied once, so a second run sees what the first one changed), its
#    service account, the well-known folders of every mailbox (git keeps no empty folders), and the
#    recent mail dated now.
[ -d "$run/store" ] || cp -r "$repo/stubs/sample/store" "$run/store"
printf '%s\n%s\n' "$user" "$password" > "$run/store/account.txt"
for mailbox in "$run"/store/*/; do
    for folder in "Deleted Items" Drafts Journal "Junk Email" Notes Outbox Tasks; do
        mkdir -p "$mailbox/Top of Information Store/$folder"
    done
done
recent="$run/store/alice@example.local/Top of Information Store/Inbox/minutes-recent.item/item.txt"
sed -i -e "s/^Sent: .*/Sent: $(date -d '-1 hour' '+%Y-%m-%d %H:%M')/" -e "s/^Received: .*/Received: $(date '+%Y-%m-%d %H:%M')/" "$recent"

# 3. The two credentials (labels in CredentialManagerConstants): one file per target name, user then password.
mkdir -p "$run/credentials"
printf '%s\n%s\n' "$user" "$password" > "$run/credentials/NXOptimiserForExchange"
printf '%s\n%s\n' "$user" "$password" > "$run/credentials/NXOptimiserForExchangeDomainController"

# 4. The Config and State rows. The program creates its tables on its first connection; it is asked to
#    do so here, so that no second copy of its schema exists.
dbdir="$common/Valmeria/NXPowerLite for Exchange v7"
mkdir -p "$dbdir"
if [ -f "$bin/NXExchangeShared.dll" ]; then
    MONO_IOMAP=all MONO_PATH="$bin" csharp -r:"$bin/NXExchangeShared.dll" -e 'NXExchangeShared.SQLiteDB.Connection.GetConnection();' > /dev/null
fi
# Opened as Connection.cs opens them: the main file by folders (as System.Data.SQLite resolves it under
# MONO_IOMAP), State and Config by the very ATTACH names it uses (SQLite takes those backslashes literally).
# Each value reaches its parameter as hex, so no character of it needs quoting.
text() { printf "CAST(x'%s' AS TEXT)" "$(printf '%s' "$1" | od -An -tx1 -v | tr -d ' \n')"; }
sqlite3 -bail "$dbdir/NXExchangeItems.db" <<EOF
.parameter init
.parameter set @state "$(text "$common"'\Valmeria\NXPowerLite for Exchange v7\NXExchangeState.db')"
.parameter set @config "$(text "$common"'\Valmeria\NXPowerLite for Exchange v7\NXExchangeConfig.db')"
.parameter set @url "$(text "file://$run/store")"
.parameter set @ad "$(text "127.0.0.1:$port")"
ATTACH DATABASE @state AS State;
ATTACH DATABASE @config AS Config;
BEGIN;
DELETE FROM Config.ConfigProvider;
INSERT INTO Config.ConfigProvider (ExchangeURL, ActiveDirectoryIPAddress) VALUES (@url, @ad);
DELETE FROM Config.Settings;
INSERT INTO Config.Settings (ImgOptMSOResize, ImgOptMSOSize, ImgOptMSOJPEGQuality, ImgOptPDFResize, ImgOptPDFSize,
    ImgOptPDFJPEGQuality, ImgOptJPEGJPEGQuality, HidContMSODiscardCropped, HidContMSOFlattenEmbedded,
    HidContPDFDeletePrivateData, HidContJPEGRemoveEXIF, HidContRemoveHidCont, HidContOlderThan, JPEGMinPixelSize)
    VALUES (1, 2, 75, 1, 2, 75, 75, 1, 1, 1, 1, 1, 1, 500000);
DELETE FROM Config.FileTypeSettings;
INSERT INTO Config.FileTypeSettings (IncludeReadOnlyFiles, IncludeFilesInZip, ImgOptOlderThan) VALUES (0, 1, 7);
DELETE FROM Config.SelectedExtensions;
INSERT INTO Config.SelectedExtensions (Extension) VALUES ('doc'), ('docx'), ('xls'), ('xlsx'), ('ppt'), ('pptx'),
    ('pdf'), ('jpg'), ('jpeg'), ('tif'), ('tiff');
DELETE FROM State.UserAccount;
INSERT INTO State.UserAccount (Name, Status, ErrorText) VALUES ('alice@example.local', 0, ''),
    ('bob@example.local', 0, ''), ('carol@example.local', 0, '');
COMMIT;
EOF

# 5. The domain controller: the LDAP stand-in with the service account and the three mailbox users.
printf '%s\n' "DC=example,DC=local" > "$run/ldap-users.txt"
printf '%s\t%s\t%s\n' "svc" "$password" "userPrincipalName=$user" >> "$run/ldap-users.txt"
for name in alice bob carol; do
    printf '%s\t%s\t%s\t%s\t%s\n' "$name" "$password" "objectClass=user" "objectCategory=person" \
        "mail=$name@example.local" >> "$run/ldap-users.txt"
done
old=$(cat "$run/ldap.pid" 2>/dev/null || true)
if [ -n "$old" ] && ps -p "$old" -o args= | grep -q LdapDirectory.exe; then
    kill "$old"
    while kill -0 "$old" 2>/dev/null; do sleep 0.2; done
fi
mono "$repo/stubs/LdapDirectory/bin/Debug/LdapDirectory.exe" "$port" "$run/ldap-users.txt" > "$run/ldap.log" 2>&1 &
echo $! > "$run/ldap.pid"
for i in 1 2 3 4 5 6 7 8 9 10; do
    grep -qs listening "$run/ldap.log" && break
    sleep 0.5
done
grep -qs listening "$run/ldap.log" || { cat "$run/ldap.log"; exit 1; }

# 6. The environment of the run.
echo "export MONO_IOMAP=all"
printf 'export MONO_EVENTLOG_TYPE=%q\n' "local:$run/eventlog"
printf 'export NX_CREDENTIALS_DIR=%q\n' "$run/credentials"
