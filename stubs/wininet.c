/* Stand-in for Windows' wininet.dll and rasapi32.dll (bin/librasapi32.so links here):
   a dial-up-only machine, offline until InternetAutodial opens a connection. */
#include <stdint.h>
#include <stdio.h>

#define ERROR_BUFFER_TOO_SMALL 603
#define ERROR_NO_CONNECTION 668
#define MAX_CONNECTIONS 16

typedef struct
{
    uint32_t dwSize;
    intptr_t hrasconn;
    char szEntryName[257];
    char szDeviceType[17];
    char szDeviceName[129];
} RASCONN;

static intptr_t connections[MAX_CONNECTIONS];
static uint32_t count;
static intptr_t lastHandle;

int InternetGetConnectedState(uint32_t *flags, uint32_t reserved)
{
    *flags = count > 0 ? 1 : 0;
    return count > 0;
}

int InternetAutodial(uint32_t flags, void *parent)
{
    if (count == MAX_CONNECTIONS)
        return 0;
    connections[count++] = ++lastHandle;
    fprintf(stderr, "wininet: dialed up connection %ld\n", (long)lastHandle);
    return 1;
}

uint32_t RasEnumConnections(RASCONN *buffer, uint32_t *size, uint32_t *found)
{
    uint32_t needed = count * sizeof(RASCONN);
    *found = count;
    if (*size < needed)
    {
        *size = needed;
        return ERROR_BUFFER_TOO_SMALL;
    }
    for (uint32_t i = 0; i < count; i++)
        buffer[i].hrasconn = connections[i];
    return 0;
}

uint32_t RasHangUp(intptr_t handle)
{
    for (uint32_t i = 0; i < count; i++)
    {
        if (connections[i] == handle)
        {
            connections[i] = connections[--count];
            fprintf(stderr, "rasapi32: hung up connection %ld\n", (long)handle);
            return 0;
        }
    }
    return ERROR_NO_CONNECTION;
}
