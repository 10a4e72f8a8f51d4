"""Stand-in for the mail server the scheduled jobs report to (Web.config Mail.Host/Mail.Port: SMTP on
127.0.0.1:8025). It keeps every message it is given; GET /mail/List answers them (from, to, subject, body)."""
import email, email.policy, socketserver, threading

# one list for every copy of this module loaded into the server (a second copy finds the port served)
MESSAGES = socketserver.__dict__.setdefault("stand_in_mail_messages", [])


class Smtp(socketserver.StreamRequestHandler):
    def say(self, line):
        self.wfile.write((line + "\r\n").encode())

    def handle(self):
        self.say("220 stand-in SMTP")
        sender, rcpts = None, []
        for raw in self.rfile:
            line = raw.decode("utf-8", "replace").strip()
            verb = line[:4].upper()
            if verb == "MAIL":
                sender, rcpts = line.split(":", 1)[1].strip(" <>"), []
            elif verb == "RCPT":
                rcpts.append(line.split(":", 1)[1].strip(" <>"))
            elif verb == "DATA":
                self.say("354 end with .")
                data = []
                for part in self.rfile:
                    if part.rstrip(b"\r\n") == b".":
                        break
                    data.append(part[1:] if part.startswith(b"..") else part)
                message = email.message_from_bytes(b"".join(data), policy=email.policy.default)
                body = message.get_body(("plain",))
                MESSAGES.append({"From": sender, "To": rcpts, "Subject": str(message["Subject"]),
                                 "Body": body.get_content() if body else ""})
                self.say("250 kept")
                continue
            elif verb == "QUIT":
                self.say("221 bye")
                return
            self.say("250 ok")


def serve(port=8025):
    try:
        server = socketserver.ThreadingTCPServer(("127.0.0.1", port), Smtp)
    except OSError:  # already served (a second load of this module)
        return
    server.daemon_threads = True
    threading.Thread(target=server.serve_forever, daemon=True).start()


serve()
ROUTES = {"/mail/List": lambda request: MESSAGES}
