#!/usr/bin/env bash
# Installs the client-side libraries from npm and copies the files the pages link into the
# site folder 001_APSWeb/src (css/, js/). The copied files are not committed (.gitignore).
# Runnable from any folder: ./tools/client-assets.sh
set -e

ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
SITE="$ROOT/001_APSWeb/src"
NM="$ROOT/node_modules"

cd "$ROOT"

# the lock file pins the exact versions
npm ci --no-audit --no-fund

mkdir -p "$SITE/css" "$SITE/js/vendor"

# Foundation 5: stylesheet, script and the jQuery and Modernizr builds it ships with
cp "$NM/foundation-sites/css/foundation.css"     "$SITE/css/foundation.css"
cp "$NM/foundation-sites/js/foundation.min.js"   "$SITE/js/foundation.min.js"
cp "$NM/foundation-sites/js/vendor/jquery.js"    "$SITE/js/vendor/jquery.js"
cp "$NM/foundation-sites/js/vendor/modernizr.js" "$SITE/js/vendor/modernizr.js"

# jQuery UI: the stylesheet refers to images/ui-icons_*.png relative to itself
cp "$NM/jquery-ui-dist/jquery-ui.css" "$SITE/css/jquery-ui.css"
cp "$NM/jquery-ui-dist/jquery-ui.js"  "$SITE/js/jquery-ui.js"
rm -rf "$SITE/css/images"
cp -r "$NM/jquery-ui-dist/images" "$SITE/css/images"

# Foundation Icons: the stylesheet loads the font files from its own folder
cp "$NM/foundation-icons/foundation-icons.css" "$SITE/css/foundation-icons.css"
for ext in eot svg ttf woff; do
    cp "$NM/foundation-icons/foundation-icons.$ext" "$SITE/css/foundation-icons.$ext"
done

echo "Client assets copied into $SITE"
