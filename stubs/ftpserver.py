# Stand-in for the demo's FTP server "myFtpServer", on Debian's python3-pyftpdlib: logs in myUserName
# with password myPassword, with write rights, on 127.0.0.1. Usage: ftpserver.py [port (21)] [folder (.)]
import sys

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer


class Handler(FTPHandler):
    def ftp_SIZE(self, path):
        # answer SIZE in either type, as many FTP servers do
        current_type, self._current_type = self._current_type, 'i'
        try:
            FTPHandler.ftp_SIZE(self, path)
        finally:
            self._current_type = current_type


port = int(sys.argv[1]) if len(sys.argv) > 1 else 21
folder = sys.argv[2] if len(sys.argv) > 2 else '.'
Handler.authorizer = DummyAuthorizer()
Handler.authorizer.add_user('myUserName', 'myPassword', folder, perm='elradfmwMT')
FTPServer(('127.0.0.1', port), Handler).serve_forever()
