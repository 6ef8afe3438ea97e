#!/usr/bin/env python3
"""Stand-in for the PaddleOCR worker that PaddleOcrWorkerClient (LANLARIO.Ocr) starts.

Not PaddleOCR: this script does the recognition with Debian's poppler-utils (pdftoppm) and
tesseract-ocr (German and English data). It speaks the client's protocol: started as
`python3 -I -S -B -E ocr_worker.py --det-model-dir DIR --rec-model-dir DIR` (the two folders
must exist; their contents are not used), it reads one request line from stdin
({"command": "recognize", "mode": ..., "pdfPath": ...}), renders every page, reads the words
with `tesseract ... tsv`, and writes one response line:
{"succeeded", "command", "pages": [{"pageNumber", "text", "elements": [{"text", "x", "y",
"width", "height", "confidence"}]}], "requestId", "errorMessage"}.
Boxes are divided by the page image size (top-left origin), confidence by 100.
Standard library only, since the client passes -I and -S.
"""

import argparse
import json
import os
import re
import subprocess
import sys
import tempfile

RESOLUTION = 200


def recognize_page(image):
    tsv = subprocess.run(
        ["tesseract", image, "stdout", "-l", "deu+eng", "tsv"],
        check=True, capture_output=True, encoding="utf-8").stdout
    width = height = 0
    elements = []
    lines = {}
    for row in tsv.splitlines()[1:]:
        cells = row.split("\t")
        if len(cells) < 12:
            continue
        level = int(cells[0])
        left, top, box_width, box_height = (int(value) for value in cells[6:10])
        if level == 1:
            width, height = box_width, box_height
            continue
        text = cells[11].strip()
        if level != 5 or not text or width == 0 or height == 0:
            continue
        elements.append({
            "text": text,
            "x": left / width,
            "y": top / height,
            "width": box_width / width,
            "height": box_height / height,
            "confidence": float(cells[10]) / 100,
        })
        lines.setdefault(tuple(cells[2:5]), []).append(text)
    page_text = "\n".join(" ".join(words) for words in lines.values())
    return page_text, elements


def recognize(pdf_path):
    with tempfile.TemporaryDirectory() as folder:
        subprocess.run(
            ["pdftoppm", "-r", str(RESOLUTION), "-png", pdf_path, os.path.join(folder, "page")],
            check=True, capture_output=True)
        images = sorted(
            (int(re.search(r"-(\d+)\.png$", name).group(1)), os.path.join(folder, name))
            for name in os.listdir(folder) if name.endswith(".png"))
        pages = []
        for number, image in images:
            text, elements = recognize_page(image)
            pages.append({"pageNumber": number, "text": text, "elements": elements})
        return pages


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--det-model-dir", required=True)
    parser.add_argument("--rec-model-dir", required=True)
    arguments = parser.parse_args()
    command = None
    try:
        for folder in (arguments.det_model_dir, arguments.rec_model_dir):
            if not os.path.isdir(folder):
                raise FileNotFoundError("model folder not found: " + folder)
        request = json.loads(sys.stdin.buffer.readline().decode("utf-8"))
        command = request.get("command")
        if command != "recognize":
            raise ValueError("unknown command: " + str(command))
        pages = recognize(request["pdfPath"])
        response = {"succeeded": True, "command": command, "pages": pages,
                    "requestId": None, "errorMessage": None}
        code = 0
    except (OSError, ValueError, KeyError, subprocess.CalledProcessError) as error:
        response = {"succeeded": False, "command": command, "pages": None,
                    "requestId": None, "errorMessage": str(error)}
        code = 1
    sys.stdout.buffer.write((json.dumps(response, ensure_ascii=False) + "\n").encode("utf-8"))
    return code


if __name__ == "__main__":
    sys.exit(main())
