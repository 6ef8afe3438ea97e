#!/usr/bin/env python3
# Stand-in for the page renderer worker that App.Updates.PageRenderer runs (the native decoder
# worker can't be had). It speaks PageRenderer's protocol:
#   page-renderer.py --binary-decode <extracted-dir-name> <decoder> <source.pdf> <output.png> <page-index>
# and renders the zero-based page of the PDF to PNG with Debian's pdftoppm (poppler-utils; the
# <decoder> argument is its path, from the "LANLARIO.DecoderExe" setting). On success it prints
# the document's page count (read with pdfinfo from the same package) and exits 0; a page index
# past the end prints the count and writes no output; anything else exits 1.
import os
import shutil
import subprocess
import sys
import tempfile


def page_count(decoder, source):
    pdfinfo = os.path.join(os.path.dirname(decoder), "pdfinfo")
    if not os.path.exists(pdfinfo):
        pdfinfo = shutil.which("pdfinfo") or "pdfinfo"
    info = subprocess.run([pdfinfo, source], capture_output=True, text=True, check=True).stdout
    for line in info.splitlines():
        if line.startswith("Pages:"):
            return int(line.split(":", 1)[1])
    raise ValueError("no page count")


def main(argv):
    if len(argv) != 6 or argv[0] != "--binary-decode":
        print("usage: --binary-decode <dir> <decoder> <source> <output> <page-index>", file=sys.stderr)
        return 1
    _, _, decoder, source, output, index_text = argv
    index = int(index_text)
    pages = page_count(decoder, source)
    if 0 <= index < pages:
        with tempfile.TemporaryDirectory() as work:
            prefix = os.path.join(work, "page")
            subprocess.run([decoder, "-png", "-r", "110", "-f", str(index + 1), "-l", str(index + 1), "-singlefile", source, prefix],
                           check=True, capture_output=True)
            shutil.move(prefix + ".png", output)
    print(pages)
    return 0


if __name__ == "__main__":
    try:
        sys.exit(main(sys.argv[1:]))
    except (OSError, ValueError, subprocess.CalledProcessError) as error:
        print(error, file=sys.stderr)
        sys.exit(1)
