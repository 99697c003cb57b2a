/*
 * Stand-in for WinPacSDK.dll, the controller's backplane library: the entry points the scan
 * engine reaches, as a plain simulation of the slot modules. A DO value written to a slot is kept,
 * and that slot's DI reads it back (per process).
 */
#include <stdint.h>

#define SLOTS 16

static uint32_t slotValue[SLOTS];
static int currentSlot;

void *uart_Open(const char *connection)
{
    (void)connection;
    return (void *)1;
}

int uart_Close(void *port)
{
    (void)port;
    return 1;
}

void pac_ChangeSlot(uint8_t slot)
{
    currentSlot = slot;
}

static uint32_t mask(int channels)
{
    return channels >= 32 ? 0xFFFFFFFFu : ((1u << channels) - 1);
}

int pac_WriteDO(void *port, int slot, int channels, uint32_t value)
{
    (void)port;
    if (slot < 0 || slot >= SLOTS) return 0;
    slotValue[slot] = value & mask(channels);
    return 1;
}

int pac_ReadDI(void *port, int slot, int channels, uint32_t *value)
{
    (void)port;
    if (slot < 0 || slot >= SLOTS || !value) return 0;
    *value = slotValue[slot] & mask(channels);
    return 1;
}

int pac_ReadDIO(void *port, int slot, int diChannels, int doChannels, uint32_t *diValue, uint32_t *doValue)
{
    if (!pac_ReadDI(port, slot, diChannels, diValue) || !doValue) return 0;
    *doValue = slotValue[slot] & mask(doChannels);
    return 1;
}
