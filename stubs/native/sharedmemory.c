/*
 * Stand-in for the controller's native shared-memory libraries (SharedMemoryCE6.dll used by 003,
 * SharedMemory.dll used by 007, sharedmemory.dll used by the licence classes of 001 and 008).
 * The real ones are device libraries that can't be had here. This one keeps the register areas in
 * real shared memory: one file, /dev/shm/EmbeddedSharedMemory, mapped by every process that loads the library.
 *
 * Layout of the file (see the README): a table of the processes that have it loaded, then for each
 * register-type number 0..4 an area of AREA_POINTS one-byte bits followed by AREA_POINTS 16-bit
 * registers, then 128 STR slots of 256 bytes, then the tag table (512 addresses, 512 types).
 * An int32 or float at register n occupies the 16-bit registers n and n+1 (low word first).
 * The licence entry points always refuse.
 */
#include <errno.h>
#include <fcntl.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <unistd.h>

#define AREA_COUNT 5
#define AREA_POINTS (1 << 20)
#define STR_SLOTS 128
#define STR_SIZE 256
#define TAG_COUNT 512
#define PROCESS_SLOTS 256
#define VERSION 100

typedef struct {
    uint8_t bits[AREA_POINTS];
    int16_t regs[AREA_POINTS];
} area_t;

typedef struct {
    int32_t processes[PROCESS_SLOTS];
    area_t areas[AREA_COUNT];
    uint8_t str[STR_SLOTS][STR_SIZE];
    int32_t tagAddress[TAG_COUNT]; /* stored as value + 1, so 0 means unset (-1) */
    int32_t tagType[TAG_COUNT];
} shm_t;

static shm_t *shm;

static shm_t *mem(void)
{
    if (shm) return shm;
    int fd = open("/dev/shm/EmbeddedSharedMemory", O_RDWR | O_CREAT, 0666);
    if (fd < 0) return NULL;
    struct stat st;
    if (fstat(fd, &st) == 0 && st.st_size < (off_t)sizeof(shm_t) && ftruncate(fd, sizeof(shm_t)) != 0) {
        close(fd);
        return NULL;
    }
    void *p = mmap(NULL, sizeof(shm_t), PROT_READ | PROT_WRITE, MAP_SHARED, fd, 0);
    close(fd);
    if (p == MAP_FAILED) return NULL;
    shm = p;
    return shm;
}

static int alive(int32_t pid)
{
    return pid > 0 && (kill(pid, 0) == 0 || errno == EPERM);
}

__attribute__((constructor)) static void attach(void)
{
    shm_t *m = mem();
    if (!m) return;
    int32_t self = getpid();
    for (int i = 0; i < PROCESS_SLOTS; i++) {
        int32_t pid = m->processes[i];
        if (pid == self) return;
        if ((pid == 0 || !alive(pid)) && __sync_bool_compare_and_swap(&m->processes[i], pid, self))
            return;
    }
}

__attribute__((destructor)) static void detach(void)
{
    if (!shm) return;
    int32_t self = getpid();
    for (int i = 0; i < PROCESS_SLOTS; i++)
        __sync_bool_compare_and_swap(&shm->processes[i], self, 0);
}

static area_t *area(int type, int offset, int count)
{
    shm_t *m = mem();
    if (!m || type < 0 || type >= AREA_COUNT || offset < 0 || count < 0 || offset + (int64_t)count > AREA_POINTS)
        return NULL;
    return &m->areas[type];
}

short sm_GetVersion(void) { return VERSION; }

short sm_GetInstanseCount(void)
{
    shm_t *m = mem();
    short n = 0;
    if (!m) return 0;
    for (int i = 0; i < PROCESS_SLOTS; i++)
        if (alive(m->processes[i])) n++;
    return n;
}

static uint32_t read_bits(int t, int o, int c, uint8_t *v)
{
    area_t *a = area(t, o, c);
    if (!a || !v) return 1;
    memcpy(v, a->bits + o, c);
    return 0;
}

static uint32_t write_bits(int t, int o, int c, const uint8_t *v)
{
    area_t *a = area(t, o, c);
    if (!a || !v) return 1;
    for (int i = 0; i < c; i++) a->bits[o + i] = v[i] ? 1 : 0;
    return 0;
}

/* 16-bit registers, read or written by words: count words from offset */
static uint32_t read_regs(int t, int o, int words, void *v)
{
    area_t *a = area(t, o, words);
    if (!a || !v) return 1;
    memcpy(v, a->regs + o, (size_t)words * 2);
    return 0;
}

static uint32_t write_regs(int t, int o, int words, const void *v)
{
    area_t *a = area(t, o, words);
    if (!a || !v) return 1;
    memcpy(a->regs + o, v, (size_t)words * 2);
    return 0;
}

#define REGISTER_FUNCTIONS(SUFFIX)                                                                       \
    uint32_t sm_ReadBits##SUFFIX(int t, int o, int c, uint8_t *v) { return read_bits(t, o, c, v); }      \
    uint32_t sm_WriteOneBit##SUFFIX(int t, int o, uint8_t v) { return write_bits(t, o, 1, &v); }         \
    uint32_t sm_WriteBits##SUFFIX(int t, int o, int c, uint8_t *v) { return write_bits(t, o, c, v); }    \
    uint32_t sm_ReadInt16Regs##SUFFIX(int t, int o, int c, int16_t *v) { return read_regs(t, o, c, v); } \
    uint32_t sm_WriteOneInt16Reg##SUFFIX(int t, int o, int16_t v) { return write_regs(t, o, 1, &v); }    \
    uint32_t sm_WriteInt16Regs##SUFFIX(int t, int o, int c, int16_t *v) { return write_regs(t, o, c, v); } \
    uint32_t sm_ReadInt32Regs##SUFFIX(int t, int o, int c, int32_t *v) { return c < 0 ? 1 : read_regs(t, o, 2 * c, v); } \
    uint32_t sm_WriteOneInt32Reg##SUFFIX(int t, int o, int32_t v) { return write_regs(t, o, 2, &v); }    \
    uint32_t sm_WriteInt32Regs##SUFFIX(int t, int o, int c, int32_t *v) { return c < 0 ? 1 : write_regs(t, o, 2 * c, v); } \
    uint32_t sm_ReadFloatRegs##SUFFIX(int t, int o, int c, float *v) { return c < 0 ? 1 : read_regs(t, o, 2 * c, v); } \
    uint32_t sm_WriteOneFloatReg##SUFFIX(int t, int o, float v) { return write_regs(t, o, 2, &v); }      \
    uint32_t sm_WriteFloatRegs##SUFFIX(int t, int o, int c, float *v) { return c < 0 ? 1 : write_regs(t, o, 2 * c, v); }

REGISTER_FUNCTIONS()
REGISTER_FUNCTIONS(Ext)

uint32_t sm_ReadStrRegsExt(int index, int length, uint8_t *bytes)
{
    shm_t *m = mem();
    if (!m || !bytes || index < 0 || index >= STR_SLOTS || length < 0 || length > STR_SIZE) return 1;
    memcpy(bytes, m->str[index], length);
    return 0;
}

uint32_t sm_WriteStrRegsExt(int index, int length, uint8_t *bytes)
{
    shm_t *m = mem();
    if (!m || !bytes || index < 0 || index >= STR_SLOTS || length < 0 || length > STR_SIZE) return 1;
    memset(m->str[index], 0, STR_SIZE);
    memcpy(m->str[index], bytes, length);
    return 0;
}

int sm_SetTagAddress(int index, int offset)
{
    shm_t *m = mem();
    if (!m || index < 0 || index >= TAG_COUNT || offset < 0) return 0;
    m->tagAddress[index] = offset + 1;
    return 1;
}

int sm_GetTagAddress(int index)
{
    shm_t *m = mem();
    if (!m || index < 0 || index >= TAG_COUNT) return -1;
    return m->tagAddress[index] - 1;
}

int sm_SetTagType(int index, int type)
{
    shm_t *m = mem();
    if (!m || index < 0 || index >= TAG_COUNT || type < 0 || type >= AREA_COUNT) return 0;
    m->tagType[index] = type + 1;
    return 1;
}

int sm_GetTagType(int index)
{
    shm_t *m = mem();
    if (!m || index < 0 || index >= TAG_COUNT) return -1;
    return m->tagType[index] - 1;
}

/* Six ASCII characters derived from this machine's identity (/etc/machine-id, else the host name). */
uint32_t sm_GetPCIDCode(uint8_t *bytes)
{
    char id[256] = "";
    FILE *f = fopen("/etc/machine-id", "r");
    if (!f || !fgets(id, sizeof id, f)) gethostname(id, sizeof id - 1);
    if (f) fclose(f);
    uint32_t h = 2166136261u;
    for (char *p = id; *p && *p != '\n'; p++) h = (h ^ (uint8_t)*p) * 16777619u;
    static const char digits[] = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
    for (int i = 0; i < 6; i++, h /= 36) bytes[i] = digits[h % 36];
    return 1;
}

/* The licence server's entry points: they always refuse. */
uint32_t sm_SetLicenseCode(uint8_t *bytes) { (void)bytes; return 0; }
uint32_t sm_SetLicenseCode20191225(uint8_t *bytes) { (void)bytes; return 0; }
