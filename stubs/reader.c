/*
 * Stand-in for the handheld tag reader, a device this machine lacks (see README). It opens a
 * pseudo-terminal, links its other end as the first free /dev/ttyUSB<n> so that it shows in the
 * program's port list, prints that name, and answers the reader's serial protocol until it is
 * stopped, when it removes the link.
 *
 *   reader [-d ADDRESS]... MEMORYFILE
 *
 * MEMORYFILE is the reader's memory: one 8-byte record per line as 16 hex digits, at addresses
 * 0, 8, 16 and so on; past the last record it reads as 0xFF bytes. It is read at every request,
 * and an erase writes it back. Each -d ADDRESS is a device that AT+DISC? reports.
 *
 *   02 01 A2 A1 A0 X 03   read 8 bytes at address A2A1A0 (X: XOR of bytes 1 to 4); the answer is
 *                         02, the 8 bytes, their XOR, 03
 *   02 10 00 00 00 10 03  erase every record; the answer is 02 00 00 03
 *   AT, AT+DISC?, AT+CONN<n>  the answers of a serial Bluetooth module; a text command ends when
 *                         nothing more arrives for 100 ms
 * A frame whose XOR or end byte is wrong, or any other command, gets no answer.
 */
#define _XOPEN_SOURCE 600
#define _DEFAULT_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <unistd.h>

#define MEMORY_SIZE 65536

static const char *memory_file;
static char **addresses;
static int address_count;
static int master;
static volatile sig_atomic_t stopping;

static void stop(int signal_number)
{
    stopping = signal_number;
}

/* Loads the memory file into memory, 0xFF past its last record; returns the record count. */
static int load_memory(unsigned char *memory)
{
    char line[256];
    int records = 0;
    FILE *file = fopen(memory_file, "r");

    memset(memory, 0xFF, MEMORY_SIZE);
    if (file == NULL)
        return 0;
    while (fgets(line, sizeof line, file) != NULL && (records + 1) * 8 <= MEMORY_SIZE) {
        unsigned char *record = memory + records * 8;
        if (sscanf(line, "%2hhx%2hhx%2hhx%2hhx%2hhx%2hhx%2hhx%2hhx", &record[0], &record[1],
                   &record[2], &record[3], &record[4], &record[5], &record[6], &record[7]) == 8)
            records++;
    }
    fclose(file);
    return records;
}

static void answer(const void *bytes, size_t length)
{
    if (write(master, bytes, length) < 0)
        perror("reader: write");
}

/* Answers one 7-byte frame that starts with 02. */
static void answer_frame(const unsigned char *frame)
{
    static unsigned char memory[MEMORY_SIZE];
    unsigned char reply[11];
    int i;

    if (frame[6] != 0x03 || (frame[1] ^ frame[2] ^ frame[3] ^ frame[4]) != frame[5])
        return;
    if (frame[1] == 0x01) {
        long address = (frame[2] << 16) | (frame[3] << 8) | frame[4];
        load_memory(memory);
        reply[0] = 0x02;
        reply[9] = 0;
        for (i = 0; i < 8; i++) {
            reply[1 + i] = address + i < MEMORY_SIZE ? memory[address + i] : 0xFF;
            reply[9] ^= reply[1 + i];
        }
        reply[10] = 0x03;
        answer(reply, 11);
    } else if (frame[1] == 0x10 && frame[2] == 0 && frame[3] == 0 && frame[4] == 0) {
        int records = load_memory(memory);
        FILE *file = fopen(memory_file, "w");
        for (i = 0; file != NULL && i < records; i++)
            fputs("FFFFFFFFFFFFFFFF\n", file);
        if (file != NULL && fclose(file) == 0)
            answer("\x02\x00\x00\x03", 4);
    }
}

/* Answers one text command. */
static void answer_text(const char *text)
{
    char reply[64];
    int i;

    if (strcmp(text, "AT") == 0) {
        answer("OK", 2);
    } else if (strcmp(text, "AT+DISC?") == 0) {
        answer("OK+DISCS", 8);
        for (i = 0; i < address_count; i++) {
            answer("OK+DISC:", 8);
            answer(addresses[i], strlen(addresses[i]));
        }
        answer("OK+DISCE", 8);
    } else if (strncmp(text, "AT+CONN", 7) == 0 && text[7] != '\0'
               && strspn(text + 7, "0123456789") == strlen(text + 7)
               && atoi(text + 7) < address_count) {
        snprintf(reply, sizeof reply, "OK+CONN%s", text + 7);
        answer(reply, strlen(reply));
    }
}

/* Opens the pseudo-terminal and links its other end; returns the link's name. */
static char *open_port(void)
{
    static char link_name[32];
    struct termios raw;
    const char *slave;
    int n;

    master = posix_openpt(O_RDWR | O_NOCTTY);
    if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0 || (slave = ptsname(master)) == NULL)
        return NULL;
    /* Terminal settings made through the master apply to the other end. */
    tcgetattr(master, &raw);
    cfmakeraw(&raw);
    tcsetattr(master, TCSANOW, &raw);
    for (n = 0; n < 256; n++) {
        snprintf(link_name, sizeof link_name, "/dev/ttyUSB%d", n);
        if (symlink(slave, link_name) == 0)
            return link_name;
        if (errno != EEXIST)
            return NULL;
    }
    return NULL;
}

int main(int argc, char **argv)
{
    unsigned char input[512];
    size_t length = 0;
    struct sigaction action;
    char *link_name;
    int option;

    addresses = calloc(argc, sizeof *addresses);
    while ((option = getopt(argc, argv, "d:")) != -1) {
        if (option != 'd')
            return 2;
        addresses[address_count++] = optarg;
    }
    if (optind != argc - 1) {
        fprintf(stderr, "usage: reader [-d ADDRESS]... MEMORYFILE\n");
        return 2;
    }
    memory_file = argv[optind];
    link_name = open_port();
    if (link_name == NULL) {
        perror("reader: pseudo-terminal");
        return 1;
    }
    memset(&action, 0, sizeof action);
    action.sa_handler = stop;
    sigaction(SIGINT, &action, NULL);
    sigaction(SIGTERM, &action, NULL);
    sigaction(SIGHUP, &action, NULL);
    printf("%s\n", link_name);
    fflush(stdout);

    while (!stopping) {
        struct pollfd port = { master, POLLIN, 0 };
        int ready = poll(&port, 1, length > 0 ? 100 : 1000);
        size_t used;

        if (ready < 0)
            continue;
        if (ready == 0) {
            /* Silence: what is held is a whole text command, or a frame cut short. */
            if (length > 0 && input[0] != 0x02) {
                char text[sizeof input + 1];
                used = 0;
                while (used < length && input[used] != 0x02)
                    used++;
                memcpy(text, input, used);
                text[used] = '\0';
                answer_text(text);
                memmove(input, input + used, length - used);
                length -= used;
            } else {
                length = 0;
            }
        } else if (!(port.revents & POLLIN)) {
            /* The program has closed the port: drop what it left unfinished. */
            length = 0;
            usleep(50000);
            continue;
        } else {
            ssize_t got = read(master, input + length, sizeof input - length);
            if (got <= 0) {
                length = 0;
                usleep(50000);
                continue;
            }
            length += got;
        }
        /* Frames are answered as soon as they are whole; text waits for silence. */
        while (length >= 7 && input[0] == 0x02) {
            answer_frame(input);
            memmove(input, input + 7, length - 7);
            length -= 7;
        }
        if (length == sizeof input)
            length = 0;
    }
    unlink(link_name);
    return 0;
}
