#!/usr/bin/env python3
# Stand-in for the program's update feed (App.Updates.UpdateSource / AppUpdater); the real feed
# server can't be had. "write" makes a feed folder:
#   releases.<channel>.json            Velopack asset feed plus the "manifest" freshness object
#   releases.<channel>.json.signature  raw r||s ECDSA P-256 / SHA-256 signature over
#                                      SigningContext + channel + ":" + manifest bytes
#   <app>-<version>-full.nupkg         a package (nuspec and one file)
#   update-public.pem                  the public key; the setting LANLARIO.UpdateKeyFile pins it
# It signs every channel's manifest with one key it generates itself on each write (openssl, Debian's package); the private
# key never enters the folder. "serve" serves the folder with python3 -m http.server on 127.0.0.1.
#   update-feed.py write <dir> [--channel linux ...] [--version 1.0.1] [--app LANLARIO]
#   update-feed.py serve <dir> [--port 8765]
import argparse
import datetime
import hashlib
import json
import os
import subprocess
import sys
import tempfile
import zipfile

SIGNING_CONTEXT = b"LANLARIO-update-manifest-v1:"


def der_to_raw(der):
    # SEQUENCE { INTEGER r, INTEGER s } -> r||s, each left-padded to 32 bytes.
    assert der[0] == 0x30
    pos = 2 if der[1] < 0x80 else 2 + (der[1] & 0x7F)
    raw = b""
    for _ in range(2):
        assert der[pos] == 0x02
        length = der[pos + 1]
        value = der[pos + 2:pos + 2 + length].lstrip(b"\x00")
        raw += value.rjust(32, b"\x00")
        pos += 2 + length
    return raw


def write_package(path, app, version):
    nuspec = f"""<?xml version="1.0" encoding="utf-8"?>
<package xmlns="http://schemas.microsoft.com/packaging/2010/07/nuspec.xsd">
  <metadata><id>{app}</id><version>{version}</version><authors>{app}</authors><description>{app}</description></metadata>
</package>
"""
    with zipfile.ZipFile(path, "w", zipfile.ZIP_DEFLATED) as package:
        package.writestr(f"{app}.nuspec", nuspec)
        package.writestr("lib/app/version.txt", version + "\n")


def write(folder, channels, version, app):
    os.makedirs(folder, exist_ok=True)
    package_name = f"{app}-{version}-full.nupkg"
    package_path = os.path.join(folder, package_name)
    write_package(package_path, app, version)
    data = open(package_path, "rb").read()
    now = datetime.datetime.now(datetime.timezone.utc).replace(microsecond=0)
    feed = {
        "Assets": [{
            "PackageId": app, "Version": version, "Type": "Full", "FileName": package_name,
            "SHA1": hashlib.sha1(data).hexdigest().upper(), "SHA256": hashlib.sha256(data).hexdigest().upper(),
            "Size": len(data), "NotesMarkdown": f"{app} {version}",
        }],
        "manifest": {
            "generatedAt": now.isoformat(), "expiresAt": (now + datetime.timedelta(days=7)).isoformat(),
            "sequence": int(now.timestamp()),
        },
    }
    body = json.dumps(feed, indent=2).encode("utf-8")
    with tempfile.TemporaryDirectory() as work:
        key = os.path.join(work, "key.pem")
        preimage = os.path.join(work, "preimage")
        subprocess.run(["openssl", "ecparam", "-name", "prime256v1", "-genkey", "-noout", "-out", key], check=True)
        subprocess.run(["openssl", "ec", "-in", key, "-pubout", "-out", os.path.join(folder, "update-public.pem")],
                       check=True, capture_output=True)
        for channel in channels:
            with open(preimage, "wb") as handle:
                handle.write(SIGNING_CONTEXT + channel.encode("utf-8") + b":" + body)
            der = subprocess.run(["openssl", "dgst", "-sha256", "-sign", key, preimage], check=True, capture_output=True).stdout
            manifest = os.path.join(folder, f"releases.{channel}.json")
            with open(manifest, "wb") as handle:
                handle.write(body)
            with open(manifest + ".signature", "wb") as handle:
                handle.write(der_to_raw(der))


def main():
    parser = argparse.ArgumentParser()
    sub = parser.add_subparsers(dest="command", required=True)
    w = sub.add_parser("write")
    w.add_argument("folder")
    w.add_argument("--channel", action="append")
    w.add_argument("--version", default="1.0.1")
    w.add_argument("--app", default="LANLARIO")
    s = sub.add_parser("serve")
    s.add_argument("folder")
    s.add_argument("--port", default="8765")
    args = parser.parse_args()
    if args.command == "write":
        write(args.folder, args.channel or ["linux"], args.version, args.app)
    else:
        os.execvp(sys.executable, [sys.executable, "-u", "-m", "http.server", args.port, "--bind", "127.0.0.1", "--directory", args.folder])


if __name__ == "__main__":
    main()
