/* Stand-in for the serial driver and the camera on COM47, preloaded into mono with LD_PRELOAD.
   Opening a port name that starts with COM gives one end of a socketpair, and a thread on the
   other end plays the camera: it logs each 4-byte command in decimal to the file named by
   CAMERA_LOG (stderr when unset) and answers the left-eye command (255 0x61 0x01 0x80) with the
   command echoed, then at most one 160x56 frame from the file named by CAMERA_FRAME. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/socket.h>
#include <termios.h>
#include <unistd.h>

#define FRAME_SIZE (160 * 56 * 2)

static int port_fd = -1;

static void write_all(int fd, const unsigned char *buf, size_t len)
{
    ssize_t n;

    while (len > 0 && (n = write(fd, buf, len)) > 0) {
        buf += n;
        len -= n;
    }
}

static void *camera(void *arg)
{
    int fd = (int)(long)arg;
    unsigned char cmd[4], frame[FRAME_SIZE];
    size_t got = 0, len;
    ssize_t n;
    const char *name;
    FILE *file;

    while ((n = read(fd, cmd + got, 4 - got)) > 0) {
        got += n;
        if (got < 4)
            continue;
        got = 0;
        name = getenv("CAMERA_LOG");
        file = name ? fopen(name, "a") : stderr;
        if (file) {
            fprintf(file, "%d %d %d %d\n", cmd[0], cmd[1], cmd[2], cmd[3]);
            if (file != stderr)
                fclose(file);
        }
        if (cmd[0] != 255 || cmd[1] != 0x61 || cmd[2] != 0x01 || cmd[3] != 0x80)
            continue;
        name = getenv("CAMERA_FRAME");
        file = name ? fopen(name, "rb") : NULL;
        if (!file)
            continue;
        len = fread(frame, 1, FRAME_SIZE, file);
        fclose(file);
        write_all(fd, cmd, 4);
        write_all(fd, frame, len);
    }
    close(fd);
    return NULL;
}

static int open_port(const char *real, const char *path, int flags, va_list args)
{
    int (*real_open)(const char *, int, ...) = dlsym(RTLD_NEXT, real);
    int fds[2];
    pthread_t thread;

    if (strncmp(path, "COM", 3) != 0)
        return real_open(path, flags, va_arg(args, int));
    if (socketpair(AF_UNIX, SOCK_STREAM, 0, fds) != 0)
        return -1;
    pthread_create(&thread, NULL, camera, (void *)(long)fds[1]);
    pthread_detach(thread);
    port_fd = fds[0];
    return port_fd;
}

int open(const char *path, int flags, ...)
{
    va_list args;
    int fd;

    va_start(args, flags);
    fd = open_port("open", path, flags, args);
    va_end(args);
    return fd;
}

int open64(const char *path, int flags, ...)
{
    va_list args;
    int fd;

    va_start(args, flags);
    fd = open_port("open64", path, flags, args);
    va_end(args);
    return fd;
}

int tcgetattr(int fd, struct termios *attr)
{
    int (*real)(int, struct termios *) = dlsym(RTLD_NEXT, "tcgetattr");

    if (fd != port_fd)
        return real(fd, attr);
    memset(attr, 0, sizeof *attr);
    return 0;
}

int tcsetattr(int fd, int action, const struct termios *attr)
{
    int (*real)(int, int, const struct termios *) = dlsym(RTLD_NEXT, "tcsetattr");

    if (fd != port_fd)
        return real(fd, action, attr);
    return 0;
}

int ioctl(int fd, unsigned long request, ...)
{
    int (*real)(int, unsigned long, void *) = dlsym(RTLD_NEXT, "ioctl");
    va_list args;
    void *arg;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (fd != port_fd || request != TIOCMGET)
        return real(fd, request, arg);
    *(int *)arg = 0;
    return 0;
}

int tcflush(int fd, int queue)
{
    int (*real)(int, int) = dlsym(RTLD_NEXT, "tcflush");
    char buf[4096];

    if (fd != port_fd)
        return real(fd, queue);
    if (queue != TCOFLUSH)
        while (recv(fd, buf, sizeof buf, MSG_DONTWAIT) > 0)
            ;
    return 0;
}
