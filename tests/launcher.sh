#!/bin/bash
# Builds the launcher and runs its jobs on small ZX Basic programs, with the real zxbc and tzxmerge through stubs/.
cd "$(dirname "$0")/.." || exit 1
xbuild /nologo /v:q src/Launcher/Launcher.csproj > /dev/null || { echo "0 passed, 1 failed"; exit 1; }
w=$(mktemp -d); T=$w/TapeFiles; mkdir -p $T $w/src $w/res
export ZXB_PATH=$PWD/stubs TZXMERGE_PATH=$PWD/stubs EMULATOR_EXE=true TAPEFILES_PATH=$T SOURCE_PATH=$w/src
for n in Loader Screen Resources; do echo "PRINT \"$n\"" > $w/$n.bas; zxbc -T $w/$n.bas -o $T/$n.tzx 2> /dev/null; done
passed=0; failed=0
check() { if eval "$2"; then passed=$((passed+1)); else failed=$((failed+1)); echo "FAIL: $1"; fi; }
launch() { out=$(mono src/Launcher/bin/Debug/Launcher.exe "$@" 2>&1); rc=$?; }

echo 'PRINT "CUADRAGON"' > $w/src/Cuadragon.zxbas
launch
check "CompilarMain exits 0" '[ $rc = 0 ]'
check "CompilarMain compiles Cuadragon.tzx at 26000" 'tzxls $T/Cuadragon.tzx | grep "Bytes: Cuadragon. (start: 26000" > /dev/null'
check "CompilarMain merges Loader, Screen, Cuadragon, Resources" '[ "$(tzxls $T/Master.tzx | grep -o "Bytes: [A-Za-z]*" | cut -c8- | xargs)" = "Loader Screen Cuadragon Resources" ]'
check "CompilarMain opens Master.tzx" 'grep -q "> true \"$T/Master.tzx\"" <<< "$out"'

rm $T/Master.tzx; echo 'PRINT "RECURSOS"' > $w/res/ResourcesGenerator.zxbas
SOURCE_PATH=$w/res launch CompilarRecursos
check "CompilarRecursos exits 0" '[ $rc = 0 ]'
check "CompilarRecursos writes a BASIC loader first" 'tzxls $T/ResourcesGenerator.tzx | sed -n 1p | grep -q "Program: loader"'
check "CompilarRecursos does not merge" '[ ! -e $T/Master.tzx ]'
check "CompilarRecursos opens ResourcesGenerator.tzx" 'grep -q "> true \"$T/ResourcesGenerator.tzx\"" <<< "$out"'

echo 'PRINT "SIN CERRAR' > $w/src/Cuadragon.zxbas
launch
check "a failed compile exits -1 with ERROR AL COMPILAR" '[ $rc = 255 ] && grep -q "ERROR AL COMPILAR" <<< "$out"'
check "a failed compile leaves no old Cuadragon.tzx" '[ ! -e $T/Cuadragon.tzx ]'
check "a failed compile neither merges nor opens the emulator" '! grep -q -e tzxmerge -e "> true" <<< "$out"'

rm -rf $w
echo "$passed passed, $failed failed"
[ $failed = 0 ]
