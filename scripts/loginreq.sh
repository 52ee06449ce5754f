#!/usr/bin/env bash
# Prints the NC_MAP_LOGIN_REQ line a game client stand-in types to log in as NAME: the world manager's handle,
# the name, and the 50 checksums of the client's data files (in REDLib.IO.SHN_DATA_FILE_INDEX order; empty where
# the server has no such file). Usage: bash scripts/loginreq.sh NAME [HANDLE]
cd "$(dirname "$0")/../data"
files="AbState ActiveSkill CharacterTitleData ChargedEffect ClassName Gather GradeItemOption ItemDismantle ItemInfo MapInfo
MiniHouse MiniHouseFurniture MiniHouseObjAni MobInfo PassiveSkill Riding SubAbState UpgradeInfo WeaponAttrib"
line="NC_MAP_LOGIN_REQ u16:${2:-1} str20:$1"
n=0
for f in $files; do
    sum=$([ -f "$f.shn" ] && md5sum "$f.shn" | cut -c1-32)
    line="$line str32:$sum"
    n=$((n + 1))
done
while [ $n -lt 50 ]; do line="$line str32:"; n=$((n + 1)); done
echo "$line"
