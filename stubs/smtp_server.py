#!/usr/bin/python3
"""Stand-in for the SMTP server that Email.SendEmail reaches (not a mail relay): Debian's aiosmtpd on
127.0.0.1, offering STARTTLS with a self-signed certificate made by openssl at start, checking AUTH
against the user and password given, and writing each message it accepts to a folder, one file a
message. The client must trust the certificate itself (the tests set
ServicePointManager.ServerCertificateValidationCallback)."""
import argparse
import os
import ssl
import subprocess
import tempfile
import threading
import time

from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult


class MailFolder:
    def __init__(self, folder):
        self.folder = folder
        os.makedirs(folder, exist_ok=True)

    async def handle_DATA(self, server, session, envelope):
        name = "{}-{}.eml".format(time.strftime("%Y%m%d%H%M%S"), time.monotonic_ns())
        with open(os.path.join(self.folder, name), "wb") as message:
            message.write(envelope.original_content or envelope.content)
        return "250 Message accepted"


def tls_context():
    folder = tempfile.mkdtemp(prefix="smtp-stub-")
    cert, key = os.path.join(folder, "cert.pem"), os.path.join(folder, "key.pem")
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "2",
                    "-subj", "/CN=localhost", "-keyout", key, "-out", cert],
                   check=True, capture_output=True)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    # Mono's SmtpClient speaks an old TLS that the default context refuses.
    context.minimum_version = ssl.TLSVersion.TLSv1
    context.set_ciphers("DEFAULT:@SECLEVEL=0")
    context.load_cert_chain(cert, key)
    return context


def authenticator(user, password):
    def check(server, session, envelope, mechanism, auth_data):
        ok = auth_data.login == user.encode() and auth_data.password == password.encode()
        return AuthResult(success=ok, handled=False)
    return check


if __name__ == "__main__":
    parser = argparse.ArgumentParser(description="SMTP stand-in")
    parser.add_argument("--port", type=int, default=2525)
    parser.add_argument("--user", required=True)
    parser.add_argument("--password", required=True)
    parser.add_argument("--folder", required=True)
    args = parser.parse_args()
    controller = Controller(MailFolder(args.folder), hostname="127.0.0.1", port=args.port,
                            tls_context=tls_context(), require_starttls=True,
                            authenticator=authenticator(args.user, args.password))
    controller.start()
    threading.Event().wait()
