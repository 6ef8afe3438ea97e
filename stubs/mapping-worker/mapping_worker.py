#!/usr/bin/env python3
"""Stand-in for the mapping worker (IInvoiceMappingWorker) that LocalMappingWorkerClient runs.

The real worker is a mapping model that can't be had here. This stand-in speaks the same protocol:
it reads one JSON request line on stdin ({"sources": [{"id", "page", "left", "top", "right",
"text"}, ...]}, the document's numbered text lines) and writes one JSON answer line on stdout
({"ok", "version", "fields", "sources", "issues"}). It maps no invoice fields: each text line of
the request becomes one value under its own id, pointing back at that line (page, its position
on the page, its text and box). It knows neither the program's field keys nor its mapping
version, so the program keeps its rule-based preview and notes why.
"""
import json
import sys

VERSION = "stand-in"


def answer(request):
    fields = {}
    sources = {}
    per_page = {}
    for line in request.get("sources") or []:
        page = line["page"]
        index = per_page.get(page, 0)
        per_page[page] = index + 1
        fields[line["id"]] = line["text"]
        sources[line["id"]] = [{
            "page": page,
            "index": index,
            "text": line["text"],
            "bounds": {"left": line["left"], "top": line["top"],
                       "width": max(0.0, line["right"] - line["left"]), "height": 0.0},
            "confidence": 1.0,
            "source": 0,
        }]
    return {"ok": True, "version": VERSION, "fields": fields, "sources": sources, "issues": []}


def main():
    line = sys.stdin.readline()
    try:
        request = json.loads(line)
    except json.JSONDecodeError as error:
        print(f"bad request: {error}", file=sys.stderr)
        return 2
    sys.stdout.write(json.dumps(answer(request)) + "\n")
    return 0


if __name__ == "__main__":
    sys.exit(main())
