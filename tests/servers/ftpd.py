#!/usr/bin/python3
"""Loopback FTP (or, with --cert, explicit FTPS) server for the tests: one user with full rights
on one folder. Run with /usr/bin/python3, which sees Debian's pyftpdlib."""
import argparse

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler, TLS_FTPHandler
from pyftpdlib.servers import FTPServer

parser = argparse.ArgumentParser()
parser.add_argument("--port", type=int, required=True)
parser.add_argument("--root", required=True)
parser.add_argument("--user", required=True)
parser.add_argument("--password", required=True)
parser.add_argument("--cert")
args = parser.parse_args()

authorizer = DummyAuthorizer()
authorizer.add_user(args.user, args.password, args.root, perm="elradfmwMT")
handler = TLS_FTPHandler if args.cert else FTPHandler
if args.cert:
    handler.certfile = args.cert
handler.authorizer = authorizer
FTPServer(("127.0.0.1", args.port), handler).serve_forever()
