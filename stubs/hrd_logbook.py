#!/usr/bin/python3
"""Stand-in for HRD Logbook's TCP interface (HRD Logbook itself is a host program, not rebuilt).

It listens on 127.0.0.1 (port 7826, as MainWindow and configure set it) and takes one command a
line, as logToHRD sends them:
  ver                              answered with a version line
  db add {CALL="..." BAND="..."}   the QSO is inserted into TABLE_HRD_CONTACTS_V01 through the
                                   ODBC DSN, each KEY into COL_KEY; QSO_DATE (yyyyMMdd) joins
                                   TIME_ON and TIME_OFF (HHmm) into the two date-times
A command it cannot read, or an insert that fails, is answered with a line that holds "error".
"""
import argparse
import datetime
import re
import socketserver

import pyodbc

VERSION = "HRD Logbook stand-in version 1.0"
DB_ADD = re.compile(r'db add \{((?:\s*[A-Z_]+="[^"]*")*)\s*\}')
FIELD = re.compile(r'([A-Z_]+)="([^"]*)"')
COLUMNS = ("CALL", "BAND", "MODE", "FREQ", "RST_SENT", "RST_RCVD", "GRIDSQUARE", "COUNTRY",
           "MY_GRIDSQUARE", "OPERATOR", "COMMENT", "NAME", "TIME_ON", "TIME_OFF")


def qso_columns(fields):
    """Column names and values of one "db add"; raises ValueError on a field it cannot place."""
    date = fields.pop("QSO_DATE", None)
    columns = {}
    for key, value in fields.items():
        if key not in COLUMNS:
            raise ValueError("unknown field " + key)
        if key in ("TIME_ON", "TIME_OFF"):
            if date is None:
                raise ValueError(key + " without QSO_DATE")
            value = datetime.datetime.strptime(date + value, "%Y%m%d%H%M")
        columns["COL_" + key] = value
    if "COL_CALL" not in columns:
        raise ValueError("no CALL")
    return columns


class Handler(socketserver.StreamRequestHandler):
    def handle(self):
        for line in self.rfile:
            answer = self.server.answer(line.decode("ascii", "replace").strip())
            self.wfile.write((answer + "\r\n").encode("ascii", "replace"))


class HrdLogbookServer(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True

    def __init__(self, port, connection_string):
        super().__init__(("127.0.0.1", port), Handler)
        self.connection_string = connection_string

    def answer(self, command):
        if command == "ver":
            return VERSION
        match = DB_ADD.fullmatch(command)
        if not match:
            return "error: unknown command"
        try:
            columns = qso_columns(dict(FIELD.findall(match.group(1))))
            sql = "INSERT INTO TABLE_HRD_CONTACTS_V01 ({}) VALUES ({})".format(
                ", ".join(columns), ", ".join("?" * len(columns)))
            with pyodbc.connect(self.connection_string, autocommit=True) as conn:
                conn.execute(sql, *columns.values())
        except (ValueError, pyodbc.Error) as ex:
            return "error: " + str(ex).replace("\r", " ").replace("\n", " ")
        return "QSO added"


if __name__ == "__main__":
    parser = argparse.ArgumentParser(description="HRD Logbook TCP interface stand-in")
    parser.add_argument("--port", type=int, default=7826)
    parser.add_argument("--dsn", default="HRDLOG")
    parser.add_argument("--user", default="hrd")
    parser.add_argument("--password", default="hrdpass")
    args = parser.parse_args()
    connection = "DSN={};uid={};pwd={}".format(args.dsn, args.user, args.password)
    HrdLogbookServer(args.port, connection).serve_forever()
