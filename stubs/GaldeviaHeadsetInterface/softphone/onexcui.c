/*
 * Stand-in for the Galdevia one-X Communicator softphone process (onexcui), the server side of its
 * COM object HeadSetInterfaceLib.GaldeviaHeadsetInterface. 001 looks for a process by this name and
 * then registers through the object, which the stand-in class (GaldeviaHeadsetInterface.cs) carries
 * here over a loopback TCP socket (port: --port or GALDEVIA_SOFTPHONE_PORT, default 47100).
 *
 * It prints every call it receives and answers it with "OK [value]", then reports what a softphone
 * reports after such a call: AnswerCall -> EstablishedEvent, HangupCall -> SessionEndedEvent,
 * HoldCall -> HeldEvent, UnholdCall -> UnheldEvent and EstablishedEvent (the call is up again),
 * MuteCall/UnmuteCall -> MuteStateEvent 1/0,
 * MakeCall -> a new connection id and SessionCreatedEvent.
 * Typed commands on stdin act on the softphone side:
 *   incoming            a call comes in (IncomingSessionEvent with a new id)
 *   answer <id>         the call is established (EstablishedEvent)
 *   hold <id> | resume <id> | end <id>
 *   mute on|off
 *   state <id> <n>      SessionUpdatedEventEx with call state n
 *   quit
 */
#include <arpa/inet.h>
#include <netinet/in.h>
#include <poll.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

static int client = -1;
static int next_id = 1;

static void say(const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    vprintf(fmt, ap);
    va_end(ap);
    printf("\n");
    fflush(stdout);
}

static void send_line(const char *fmt, ...)
{
    char line[256];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(line, sizeof line - 1, fmt, ap);
    va_end(ap);
    if (client < 0) { say("no client registered; not sent: %s", line); return; }
    if (strncmp(line, "OK", 2) != 0) say("sent: %s", line);
    strcat(line, "\n");
    if (write(client, line, strlen(line)) < 0) say("send failed");
}

static void on_call(char *line)
{
    char name[64] = "", arg[128] = "";
    say("received: %s", line);
    sscanf(line, "%63s %127s", name, arg);
    int id = atoi(arg);
    if (!strcmp(name, "Register") || !strcmp(name, "Unregister")) send_line("OK");
    else if (!strcmp(name, "AnswerCall")) { send_line("OK"); send_line("EstablishedEvent %d", id); }
    else if (!strcmp(name, "HangupCall")) { send_line("OK"); send_line("SessionEndedEvent %d", id); }
    else if (!strcmp(name, "HoldCall")) { send_line("OK"); send_line("HeldEvent %d", id); }
    else if (!strcmp(name, "UnholdCall")) { send_line("OK"); send_line("UnheldEvent %d", id); send_line("EstablishedEvent %d", id); }
    else if (!strcmp(name, "MuteCall")) { send_line("OK"); send_line("MuteStateEvent 1"); }
    else if (!strcmp(name, "UnmuteCall")) { send_line("OK"); send_line("MuteStateEvent 0"); }
    else if (!strcmp(name, "MakeCall")) { id = next_id++; send_line("OK %d", id); send_line("SessionCreatedEvent %d", id); }
    else send_line("ERROR unknown call %s", name);
}

/* Returns 0 on quit. */
static int on_command(char *line)
{
    char w0[32] = "", w1[32] = "", w2[32] = "";
    int n = sscanf(line, "%31s %31s %31s", w0, w1, w2);
    if (n < 1) return 1;
    if (!strcmp(w0, "quit")) return 0;
    if (!strcmp(w0, "incoming")) send_line("IncomingSessionEvent %d", next_id++);
    else if (!strcmp(w0, "answer") && n >= 2) send_line("EstablishedEvent %s", w1);
    else if (!strcmp(w0, "hold") && n >= 2) send_line("HeldEvent %s", w1);
    else if (!strcmp(w0, "resume") && n >= 2) { send_line("UnheldEvent %s", w1); send_line("EstablishedEvent %s", w1); }
    else if (!strcmp(w0, "end") && n >= 2) send_line("SessionEndedEvent %s", w1);
    else if (!strcmp(w0, "mute") && n >= 2) send_line("MuteStateEvent %d", strcmp(w1, "on") == 0);
    else if (!strcmp(w0, "state") && n >= 3) send_line("SessionUpdatedEventEx %s %s", w1, w2);
    else say("commands: incoming | answer <id> | hold <id> | resume <id> | end <id> | mute on|off | state <id> <n> | quit");
    return 1;
}

int main(int argc, char **argv)
{
    const char *env = getenv("GALDEVIA_SOFTPHONE_PORT");
    int port = env ? atoi(env) : 47100;
    for (int i = 1; i + 1 < argc; i++)
        if (!strcmp(argv[i], "--port")) port = atoi(argv[++i]);

    int server = socket(AF_INET, SOCK_STREAM, 0);
    int one = 1;
    setsockopt(server, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    struct sockaddr_in a = {0};
    a.sin_family = AF_INET;
    a.sin_port = htons((unsigned short)port);
    a.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    if (bind(server, (struct sockaddr *)&a, sizeof a) < 0 || listen(server, 1) < 0) {
        fprintf(stderr, "onexcui: cannot listen on 127.0.0.1:%d\n", port);
        return 1;
    }
    say("one-X softphone stand-in listening on 127.0.0.1:%d", port);

    char in[1024], cin[1024];
    size_t inlen = 0, cinlen = 0;
    int stdin_fd = 0;
    for (;;) {
        struct pollfd p[2] = {{stdin_fd, POLLIN, 0}, {client >= 0 ? client : server, POLLIN, 0}};
        if (poll(p, 2, -1) < 0) continue;
        if (p[0].revents) {
            ssize_t r = read(0, in + inlen, sizeof in - 1 - inlen);
            /* Without typed commands (stdin closed) it goes on serving the client. */
            if (r <= 0) stdin_fd = -1;
            else {
                inlen += (size_t)r;
                char *nl;
                while ((nl = memchr(in, '\n', inlen))) {
                    *nl = 0;
                    if (!on_command(in)) goto done;
                    inlen -= (size_t)(nl + 1 - in);
                    memmove(in, nl + 1, inlen);
                }
            }
        }
        if (p[1].revents) {
            if (client < 0) {
                client = accept(server, NULL, NULL);
                say("client connected");
                cinlen = 0;
            } else {
                ssize_t r = read(client, cin + cinlen, sizeof cin - 1 - cinlen);
                if (r <= 0) { close(client); client = -1; say("client disconnected"); continue; }
                cinlen += (size_t)r;
                char *nl;
                while ((nl = memchr(cin, '\n', cinlen))) {
                    *nl = 0;
                    if (nl > cin && nl[-1] == '\r') nl[-1] = 0;
                    on_call(cin);
                    cinlen -= (size_t)(nl + 1 - cin);
                    memmove(cin, nl + 1, cinlen);
                }
            }
        }
    }
done:
    if (client >= 0) close(client);
    close(server);
    return 0;
}
