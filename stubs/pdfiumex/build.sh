#!/bin/sh
# Builds libpdfiumex.so, the stand-in for the maker's own pdfium build "pdfiumex", with the machine's
# C++ compiler. Needs Debian's libqpdf-dev. Usage: build.sh <pdfium package folder> <rid> <output .so>
# The package folder is the restored bblanchon.PDFium.Linux (headers in build/native/include/pdfium,
# libpdfium.so in runtimes/<rid>/native); the stand-in finds libpdfium.so beside itself ($ORIGIN).
set -e
pkg="$1"; rid="$2"; out="$3"
here=$(dirname "$0")
[ -f /usr/include/qpdf/QPDF.hh ] || { echo "pdfiumex: needs Debian's libqpdf-dev and a C++ compiler (apt-get install libqpdf-dev g++)" >&2; exit 1; }
mkdir -p "$(dirname "$out")"
${CXX:-c++} -std=c++17 -O2 -fPIC -shared -fvisibility=hidden -Wall -Wno-unused-parameter -DPOINTERHOLDER_TRANSITION=4 \
  -I"$pkg/build/native/include/pdfium" "$here"/core.cpp "$here"/objects.cpp "$here"/navigation.cpp \
  -o "$out.$$" -Wl,--no-as-needed -L"$pkg/runtimes/$rid/native" -lpdfium -lqpdf -ldl -Wl,-rpath,'$ORIGIN'
mv -f "$out.$$" "$out"
