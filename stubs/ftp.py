# Stand-in for the FTP server of the face images: Debian's python3-pyftpdlib on 127.0.0.1 with the two accounts
# the game's FtpWebRequests use (LoginPanel: face login, MainPanel: face registration), both writing to ROOT
# (the game's ftp setting names ROOT/pic/). Usage: python3 stubs/ftp.py PORT ROOT
import os
import sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

port, root = int(sys.argv[1]), sys.argv[2]
os.makedirs(os.path.join(root, "pic"), exist_ok=True)
authorizer = DummyAuthorizer()
for user, password in (("FTP_USER", "FTP_PASSWORD"), ("FTP_USER_PLACEHOLDER", "FTP_PASSWORD_PLACEHOLDER")):
    authorizer.add_user(user, password, root, perm="elradfmw")
FTPHandler.authorizer = authorizer
FTPServer(("127.0.0.1", port), FTPHandler).serve_forever()
