/*
 * Stand-in for the Skara robot arm's controller on RS-232, for the tests and the example.
 * Usage: skara-arm LINK. It opens a pseudo-terminal and links it at LINK, the COMPort setting.
 * It prints each command it receives (each ends in "<EOF>"), answers each command it knows with
 * the line "DONE", answers GetSpeed with "spd=N" first, N the last AllSpeed value, and stays
 * silent on a command that it does not know, or whose arguments are not all numbers or not as
 * many as the command takes.
 */
#include <pty.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <unistd.h>

static const struct { const char *name; int arguments; } known[] = { { "HOME", 0 },
    { "GetSpeed", 0 }, { "Box", 5 }, { "BDox", 1 }, { "Table", 1 }, { "TDable", 1 }, { "Align", 1 },
    { "ADlign", 1 }, { "AllSpeed", 1 }, { "ZDown", 1 }, { "ZUp", 1 }, { "XShift", 1 },
    { "YShift", 1 }, { "Stop", 0 }, { NULL, 0 } };
static int speed = 100;

/* The number of arguments, or -1 where one is not a number. */
static int count_numbers(char *arguments)
{
    char *argument, *end;
    int count = 0;

    for (argument = arguments ? strtok(arguments, ",") : NULL; argument; argument = strtok(NULL, ",")) {
        strtod(argument, &end);
        if (end == argument || *end)
            return -1;
        count++;
    }
    return count;
}

static void answer(int port, char *command)
{
    char *arguments = strchr(command, ',');
    int i;

    printf("received: %s\n", command);
    if (arguments)
        *arguments++ = 0;
    for (i = 0; known[i].name && strcmp(known[i].name, command); i++)
        ;
    if (!known[i].name || count_numbers(arguments) != known[i].arguments)
        return;
    if (!strcmp(command, "AllSpeed") && arguments)
        speed = atoi(arguments);
    if (!strcmp(command, "GetSpeed"))
        dprintf(port, "spd=%d\n", speed);
    dprintf(port, "DONE\n");
}

int main(int argc, char **argv)
{
    int master, slave;
    struct termios raw;
    char buffer[1024], *end;
    size_t length = 0;
    ssize_t count;

    if (argc != 2) {
        fprintf(stderr, "usage: %s LINK\n", argv[0]);
        return 2;
    }
    if (openpty(&master, &slave, NULL, NULL, NULL) < 0) {
        perror("openpty");
        return 1;
    }
    tcgetattr(slave, &raw);
    cfmakeraw(&raw);
    tcsetattr(slave, TCSANOW, &raw);
    unlink(argv[1]);
    if (symlink(ttyname(slave), argv[1]) < 0) {
        perror(argv[1]);
        return 1;
    }
    setvbuf(stdout, NULL, _IOLBF, 0);
    printf("arm stand-in at %s\n", argv[1]);
    /* The slave stays open here too, so reading goes on while the port is closed. */
    while ((count = read(master, buffer + length, sizeof buffer - 1 - length)) > 0) {
        length += count;
        buffer[length] = 0;
        while ((end = strstr(buffer, "<EOF>"))) {
            *end = 0;
            answer(master, buffer);
            length -= end + 5 - buffer;
            memmove(buffer, end + 5, length + 1);
        }
        if (length == sizeof buffer - 1)
            length = 0;
    }
    return 0;
}
