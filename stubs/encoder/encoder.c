/* Stand-in for the Windows encoder build ixrivex_encoder.exe, an ffmpeg build with DirectShow, that
 * Monitor.Client starts. "-list_devices true -f dshow -i dummy" is answered on stderr in ffmpeg's dshow
 * format from the devices file named by the environment variable STUB_DEVICES: its "video NAME" lines
 * as video devices, then its "capture NAME" lines as audio devices, each followed by its alternative
 * name, and it ends as ffmpeg does. Every other command runs in Debian's ffmpeg as this process's
 * child, which dies with it. */
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/prctl.h>
#include <sys/wait.h>
#include <unistd.h>

static void list_devices(const char *kind, const char *type)
{
    const char *path = getenv("STUB_DEVICES");
    FILE *file = path ? fopen(path, "r") : NULL;
    size_t length = strlen(kind);
    char line[1024];
    int index = 0;

    if (file == NULL)
        return;
    while (fgets(line, sizeof line, file)) {
        line[strcspn(line, "\r\n")] = '\0';
        if (strncmp(line, kind, length) != 0 || line[length] != ' ')
            continue;
        fprintf(stderr, "[dshow @ %p] \"%s\" (%s)\n", (void *)file, line + length + 1, type);
        fprintf(stderr, "[dshow @ %p]   Alternative name \"@device_stub_%s_%d\"\n", (void *)file, kind, index++);
    }
    fclose(file);
}

int main(int argc, char **argv)
{
    static const char *listing[] = { "-list_devices", "true", "-f", "dshow", "-i", "dummy" };
    pid_t parent = getpid(), child;
    int i = 0, status;

    while (argc == 7 && i < 6 && strcmp(argv[i + 1], listing[i]) == 0)
        i++;
    if (i == 6) {
        list_devices("video", "video");
        list_devices("capture", "audio");
        fputs("dummy: Immediate exit requested\n", stderr);
        return 1;
    }

    child = fork();
    if (child == 0) {
        prctl(PR_SET_PDEATHSIG, SIGKILL);
        if (getppid() != parent)
            _exit(1);
        argv[0] = "ffmpeg";
        execvp("ffmpeg", argv);
        perror("ffmpeg");
        _exit(127);
    }
    if (child < 0 || waitpid(child, &status, 0) < 0)
        return 1;
    return WIFEXITED(status) ? WEXITSTATUS(status) : 128 + WTERMSIG(status);
}
