/* Stand-in for the WinIo driver library, which is Windows-only and can't be had here. It serves
   the four calls the program makes from a simulated PCI configuration space: the file named by
   WINIO_CFG_IMAGE, where the function at address pfa (bus << 8 | device << 3 | function) has its
   4 KiB at byte pfa * 4096, as in PCIe's enhanced configuration space. Dwords are little-endian.
   Built as WinIo.dll.so, which .NET finds for [DllImport("WinIo.dll")]. */
#include <stdio.h>
#include <stdlib.h>
#include <stdint.h>

static FILE *image;

/* 1 when the image opens for reading and writing, else 0 (a 4-byte Win32 BOOL). */
int InitializeWinIo(void)
{
    const char *path = getenv("WINIO_CFG_IMAGE");
    image = path ? fopen(path, "r+b") : NULL;
    return image != NULL;
}

void ShutdownWinIo(void)
{
    fclose(image);
}

/* 0xFFFFFFFF past the end of the image, as for an absent function. */
uint32_t GetCfgVal(uint32_t pfa, uint32_t offset)
{
    unsigned char b[4];
    if (fseek(image, (long)pfa * 4096 + offset, SEEK_SET) != 0 || fread(b, 1, 4, image) != 4)
        return 0xFFFFFFFF;
    return b[0] | b[1] << 8 | b[2] << 16 | (uint32_t)b[3] << 24;
}

uint32_t SetCfgVal(uint32_t pfa, uint32_t offset, uint32_t value)
{
    unsigned char b[4] = { value, value >> 8, value >> 16, value >> 24 };
    fseek(image, (long)pfa * 4096 + offset, SEEK_SET);
    fwrite(b, 1, 4, image);
    fflush(image);
    return GetCfgVal(pfa, offset);
}
