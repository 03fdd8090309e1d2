/* Stand-in for the DfuSe DFU driver libraries STDFU.DLL, STDFUFiles.DLL and STDFUPRT.dll, for
 * hid.dll's HidD_GetHidGuid and for setupapi.dll's device-interface enumeration, for Mono on a
 * machine without Windows, the DFU driver or a pipette. Mapped for dfuLib by the dllmap in
 * stubs/dfuLib.dll.config (see stubs/DfuStubs.targets), and for RAP's setupapi.dll calls (the same
 * four) in the terminal by stubs/RAP.dll.config. Only the entry points dfuLib calls.
 *
 * STDFUFiles: real DfuSe .dfu files: the 11-byte "DfuSe" prefix, "Target" records of
 *   (address, size, data) elements, and the 16-byte "UFD" suffix with its CRC32.
 * STDFU, STDFUPRT: one simulated device in DFU (bootloader) mode, VID 0x0483 PID 0xDF11, with a
 *   flash memory of 2 KiB sectors at 0x08000000. Its size is STDFU_STUB_FLASH_SIZE bytes
 *   (default 262144); when STDFU_STUB_FLASH_FILE names a file, the flash is loaded from it and
 *   saved to it after each erase or upgrade. The first 14 KiB hold the bootloader (the headroom
 *   dfuWrapper.Upgrade keeps free): the mapping marks those sectors neither readable nor writable,
 *   and filtering an image for upload leaves them out, so an upload holds the firmware only.
 *   Erase, upgrade (write), upload (read) and return run on a thread per operation, block by
 *   block, with the progress in the context.
 * setupapi: that device is the one interface of the class GUID_DFU_JALBEVIO.
 * Paths may hold backslashes. Results are the DfuSe codes (0x12340000 is success).
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

#define NOERROR                  0x12340000u
#define STDFU_BADPARAMETER       (0x12340000u + 2)
#define STDFU_OPENDRIVERERROR    (0x12340000u + 5)
#define PRT_BADPARAMETER         (0x12345000u + 8)
#define PRT_DFUERROR             (0x12345000u + 11)
#define FILES_BADSUFFIX          (0x12346000u + 2)
#define FILES_UNABLETOOPENFILE   (0x12346000u + 3)
#define FILES_BADFORMAT          (0x12346000u + 5)
#define FILES_BADADDRESSRANGE    (0x12346000u + 6)
#define FILES_BADPARAMETER       (0x12346000u + 8)

#define OP_RETURN 1
#define OP_UPLOAD 2
#define OP_ERASE 3
#define OP_UPGRADE 4

#define FLASH_BASE 0x08000000u
#define SECTOR 2048u
#define TRANSFER 2048u
#define BOOTLOADER 14336u   /* protected sectors at the start of the flash */

static const char DEVICE_PATH[] =
    "\\\\?\\usb#vid_0483&pid_df11#00000000001a#{bb35127a-9075-42bc-819d-5402d879f678}";

typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID;
static const GUID GUID_DFU_JALBEVIO = { 0xBB35127A, 0x9075, 0x42BC, { 0x81, 0x9D, 0x54, 0x02, 0xD8, 0x79, 0xF6, 0x78 } };
static const GUID GUID_HID = { 0x4D1E55B2, 0xF16F, 0x11CF, { 0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 } };

/* The packed layouts of dfuLib's structs. */
#pragma pack(push, 1)
typedef struct {
    uint8_t bLength, bDescriptorType; uint16_t bcdUSB;
    uint8_t bDeviceClass, bDeviceSubClass, bDeviceProtocol, bMaxPacketSize0;
    uint16_t idVendor, idProduct, bcdDevice;
    uint8_t iManufacturer, iProduct, iSerialNumber, bNumConfigurations;
} USB_DEVICE_DESCRIPTOR;
typedef struct {
    uint8_t bLength, bDescriptorType, bmAttributes;
    uint16_t wDetachTimeOut, wTransferSize, bcdDFUVersion;
} DFU_FUNCTIONAL_DESCRIPTOR;
typedef struct {
    uint32_t dwStartAddress, dwAliasedAddress, dwSectorIndex, dwSectorSize;
    uint8_t bSectorType; int32_t UseForOperation;
} MAPPINGSECTOR;
typedef struct { uint8_t nAlternate; char name[260]; uint32_t NbSectors; MAPPINGSECTOR *pSectors; } MAPPING;
typedef struct { uint32_t dwAddress, dwDataLength; uint8_t *Data; } DFUIMAGEELEMENT;
typedef struct { uint8_t bStatus, bwPollTimeout[3], bState, iString; } DFUSTATUS;
typedef struct {
    GUID DfuGUID, AppGUID;
    uint32_t Operation; int32_t bDontSendFFTransfersForUpgrade;
    void *hImage; char szDevLink[260]; uint32_t dwTag; uint8_t Percent; uint16_t wTransferSize;
    DFUSTATUS LastDFUStatus; int32_t CurrentRequest;
    uint32_t CurrentNBlock, CurrentLength, CurrentAddress, CurrentImageElement, ErrorCode;
    void *hDevice;
} DFUThreadContext;
#pragma pack(pop)
_Static_assert(sizeof(DFUThreadContext) == 353, "DFUThreadContext layout");
_Static_assert(sizeof(MAPPING) == 273, "MAPPING layout");

typedef struct { uint32_t cbSize; GUID InterfaceClassGuid; uint32_t Flags; void *Reserved; } SP_DEVICE_INTERFACE_DATA;
typedef struct { uint32_t cbSize; GUID ClassGuid; uint32_t DevInst; void *Reserved; } SP_DEVINFO_DATA;
typedef struct { uint32_t cbSize; char DevicePath[256]; } SP_DEVICE_INTERFACE_DETAIL_DATA;

/* ---------------------------------------------------------------- images and .dfu files */

typedef struct { uint32_t addr, size; uint8_t *data; } Element;
typedef struct { uint8_t alt; char name[255]; uint32_t count; Element *el; } Image;
typedef struct {
    char path[4096];
    uint8_t *buf; size_t len;   /* read: the whole file; write: the target records so far */
    uint16_t vid, pid, bcd; uint8_t targets; int writing;
} DfuFile;

static uint32_t rd32(const uint8_t *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }
static uint16_t rd16(const uint8_t *p) { return (uint16_t)(p[0] | p[1] << 8); }
static void wr32(uint8_t *p, uint32_t v) { p[0] = v; p[1] = v >> 8; p[2] = v >> 16; p[3] = v >> 24; }
static void wr16(uint8_t *p, uint16_t v) { p[0] = v; p[1] = v >> 8; }

/* The DFU suffix CRC: reflected CRC32, initial value ~0, no final inversion. */
static uint32_t crc32(const uint8_t *p, size_t n)
{
    uint32_t c = 0xFFFFFFFFu;
    while (n--) {
        c ^= *p++;
        for (int k = 0; k < 8; k++)
            c = (c >> 1) ^ (0xEDB88320u & -(c & 1));
    }
    return c;
}

static void unix_path(const char *in, char *out, size_t n)
{
    snprintf(out, n, "%s", in);
    for (char *p = out; *p; p++)
        if (*p == '\\')
            *p = '/';
}

static Image *image_new(uint8_t alt, const char *name, uint32_t count)
{
    Image *im = calloc(1, sizeof *im);
    im->alt = alt;
    snprintf(im->name, sizeof im->name, "%s", name ? name : "");
    im->count = count;
    im->el = calloc(count ? count : 1, sizeof(Element));
    return im;
}

static void image_free(Image *im)
{
    for (uint32_t i = 0; i < im->count; i++)
        free(im->el[i].data);
    free(im->el);
    free(im);
}

static uint32_t write_file(DfuFile *f)
{
    size_t total = 11 + f->len + 16;
    uint8_t *out = malloc(total);
    memcpy(out, "DfuSe", 5);
    out[5] = 1;
    wr32(out + 6, (uint32_t)total);   /* the DFU image size: the whole file */
    out[10] = f->targets;
    memcpy(out + 11, f->buf, f->len);
    uint8_t *s = out + 11 + f->len;
    wr16(s, f->bcd); wr16(s + 2, f->pid); wr16(s + 4, f->vid); wr16(s + 6, 0x011A);
    memcpy(s + 8, "UFD", 3);
    s[11] = 16;
    wr32(s + 12, crc32(out, total - 4));
    FILE *fp = fopen(f->path, "wb");
    size_t done = fp ? fwrite(out, 1, total, fp) : 0;
    if (fp)
        fclose(fp);
    free(out);
    return done == total ? NOERROR : FILES_UNABLETOOPENFILE;
}

uint32_t STDFUFILES_OpenExistingDFUFile(const char *path, void **phFile, uint16_t *pVid, uint16_t *pPid,
                                        uint16_t *pBcd, uint8_t *pNbImages)
{
    DfuFile *f = calloc(1, sizeof *f);
    unix_path(path, f->path, sizeof f->path);
    FILE *fp = fopen(f->path, "rb");
    if (!fp) {
        free(f);
        return FILES_UNABLETOOPENFILE;
    }
    fseek(fp, 0, SEEK_END);
    f->len = (size_t)ftell(fp);
    fseek(fp, 0, SEEK_SET);
    f->buf = malloc(f->len ? f->len : 1);
    size_t got = fread(f->buf, 1, f->len, fp);
    fclose(fp);

    uint32_t res = NOERROR;
    const uint8_t *s = f->buf + f->len - 16;
    if (got != f->len || f->len < 27 || memcmp(f->buf, "DfuSe", 5) != 0 || f->buf[5] != 1)
        res = FILES_BADFORMAT;
    else if (memcmp(s + 8, "UFD", 3) != 0 || s[11] != 16 || crc32(f->buf, f->len - 4) != rd32(s + 12))
        res = FILES_BADSUFFIX;
    if (res != NOERROR) {
        free(f->buf);
        free(f);
        return res;
    }
    *pBcd = rd16(s);
    *pPid = rd16(s + 2);
    *pVid = rd16(s + 4);
    *pNbImages = f->targets = f->buf[10];
    *phFile = f;
    return NOERROR;
}

uint32_t STDFUFILES_CreateNewDFUFile(const char *path, void **phFile, uint16_t vid, uint16_t pid, uint16_t bcd)
{
    DfuFile *f = calloc(1, sizeof *f);
    unix_path(path, f->path, sizeof f->path);
    f->vid = vid; f->pid = pid; f->bcd = bcd;
    f->writing = 1;
    uint32_t res = write_file(f);
    if (res != NOERROR) {
        free(f);
        return res;
    }
    *phFile = f;
    return NOERROR;
}

uint32_t STDFUFILES_CloseDFUFile(void *hFile)
{
    DfuFile *f = hFile;
    if (!f)
        return FILES_BADPARAMETER;
    free(f->buf);
    free(f);
    return NOERROR;
}

/* Adds a "Target" record and rewrites the file, so it is complete after each append. */
uint32_t STDFUFILES_AppendImageToDFUFile(void *hFile, void *hImage)
{
    DfuFile *f = hFile;
    Image *im = hImage;
    if (!f || !im || !f->writing)
        return FILES_BADPARAMETER;
    uint32_t size = 0;
    for (uint32_t i = 0; i < im->count; i++)
        size += 8 + im->el[i].size;
    f->buf = realloc(f->buf, f->len + 274 + size);
    uint8_t *p = f->buf + f->len;
    memset(p, 0, 274);
    memcpy(p, "Target", 6);
    p[6] = im->alt;
    wr32(p + 7, im->name[0] != 0);
    memcpy(p + 11, im->name, strlen(im->name));
    wr32(p + 266, size);
    wr32(p + 270, im->count);
    p += 274;
    for (uint32_t i = 0; i < im->count; i++) {
        wr32(p, im->el[i].addr);
        wr32(p + 4, im->el[i].size);
        memcpy(p + 8, im->el[i].data, im->el[i].size);
        p += 8 + im->el[i].size;
    }
    f->len += 274 + size;
    f->targets++;
    return write_file(f);
}

uint32_t STDFUFILES_ReadImageFromDFUFile(void *hFile, int32_t rank, void **pImage)
{
    DfuFile *f = hFile;
    if (!f || f->writing || rank < 0 || rank >= f->targets)
        return FILES_BADPARAMETER;
    size_t end = f->len - 16, off = 11;
    for (int t = 0;; t++) {
        if (off + 274 > end || memcmp(f->buf + off, "Target", 6) != 0)
            return FILES_BADFORMAT;
        const uint8_t *p = f->buf + off;
        uint32_t size = rd32(p + 266), count = rd32(p + 270);
        if (size > end - off - 274)
            return FILES_BADFORMAT;
        if (t < rank) {
            off += 274 + size;
            continue;
        }
        char name[255];
        memcpy(name, p + 11, 254);
        name[254] = 0;
        Image *im = image_new(p[6], rd32(p + 7) ? name : "", count);
        size_t e = 274;
        for (uint32_t i = 0; i < count; i++) {
            if (e + 8 > 274 + (size_t)size || rd32(p + e + 4) > 274 + (size_t)size - e - 8) {
                image_free(im);
                return FILES_BADFORMAT;
            }
            im->el[i].addr = rd32(p + e);
            im->el[i].size = rd32(p + e + 4);
            im->el[i].data = malloc(im->el[i].size ? im->el[i].size : 1);
            memcpy(im->el[i].data, p + e + 8, im->el[i].size);
            e += 8 + im->el[i].size;
        }
        *pImage = im;
        return NOERROR;
    }
}

/* One element per sector of the mapping; an upload fills in the data. */
uint32_t STDFUFILES_CreateImageFromMapping(void **pHandle, const MAPPING *m)
{
    if (!pHandle || !m)
        return FILES_BADPARAMETER;
    char name[255];
    memcpy(name, m->name, 254);
    name[254] = 0;
    Image *im = image_new(m->nAlternate, name, m->NbSectors);
    for (uint32_t i = 0; i < m->NbSectors; i++) {
        im->el[i].addr = m->pSectors[i].dwStartAddress;
        im->el[i].size = m->pSectors[i].dwSectorSize;
        im->el[i].data = calloc(1, im->el[i].size);
    }
    *pHandle = im;
    return NOERROR;
}

uint32_t STDFUFILES_DuplicateImage(void *hSource, void **pDest)
{
    Image *s = hSource;
    if (!s || !pDest)
        return FILES_BADPARAMETER;
    Image *d = image_new(s->alt, s->name, s->count);
    for (uint32_t i = 0; i < s->count; i++) {
        d->el[i] = s->el[i];
        d->el[i].data = malloc(s->el[i].size ? s->el[i].size : 1);
        memcpy(d->el[i].data, s->el[i].data, s->el[i].size);
    }
    *pDest = d;
    return NOERROR;
}

/* Every element must lie in the memory the mapping describes. For an upload, what an element
 * starts with in unreadable sectors (the bootloader at the start of the flash) is left out, and
 * an element with nothing else is dropped. */
uint32_t STDFUFILES_FilterImageForOperation(void *hImage, const MAPPING *m, uint32_t operation, int32_t bTruncateLeadFF)
{
    Image *im = hImage;
    if (!im || !m || m->NbSectors == 0)
        return FILES_BADPARAMETER;
    const MAPPINGSECTOR *last = &m->pSectors[m->NbSectors - 1];
    uint64_t lo = m->pSectors[0].dwStartAddress, hi = (uint64_t)last->dwStartAddress + last->dwSectorSize;
    for (uint32_t i = 0; i < im->count; i++)
        if (im->el[i].addr < lo || (uint64_t)im->el[i].addr + im->el[i].size > hi)
            return FILES_BADADDRESSRANGE;
    if (operation != OP_UPLOAD)
        return NOERROR;
    uint32_t kept = 0;
    for (uint32_t i = 0; i < im->count; i++) {
        Element e = im->el[i];
        uint64_t start = e.addr, end = (uint64_t)e.addr + e.size;
        for (uint32_t k = 0; k < m->NbSectors; k++) {
            const MAPPINGSECTOR *s = &m->pSectors[k];
            if (!(s->bSectorType & 1) && s->dwStartAddress <= start && start < (uint64_t)s->dwStartAddress + s->dwSectorSize)
                start = (uint64_t)s->dwStartAddress + s->dwSectorSize;
        }
        if (start >= end) {
            free(e.data);
            continue;
        }
        memmove(e.data, e.data + (start - e.addr), end - start);
        e.addr = (uint32_t)start;
        e.size = (uint32_t)(end - start);
        im->el[kept++] = e;
    }
    im->count = kept;
    return NOERROR;
}

uint32_t STDFUFILES_DestroyImage(void **pHandle)
{
    if (!pHandle || !*pHandle)
        return FILES_BADPARAMETER;
    image_free(*pHandle);
    *pHandle = NULL;
    return NOERROR;
}

uint32_t STDFUFILES_GetImageAlternate(void *hImage, uint8_t *pAlternate)
{
    Image *im = hImage;
    if (!im)
        return FILES_BADPARAMETER;
    *pAlternate = im->alt;
    return NOERROR;
}

uint32_t STDFUFILES_GetImageNbElement(void *hImage, uint32_t *pNbElements)
{
    Image *im = hImage;
    if (!im)
        return FILES_BADPARAMETER;
    *pNbElements = im->count;
    return NOERROR;
}

uint32_t STDFUFILES_GetImageName(void *hImage, char *name)
{
    Image *im = hImage;
    if (!im)
        return FILES_BADPARAMETER;
    strcpy(name, im->name);
    return NOERROR;
}

uint32_t STDFUFILES_SetImageName(void *hImage, const char *name)
{
    Image *im = hImage;
    if (!im || !name)
        return FILES_BADPARAMETER;
    snprintf(im->name, sizeof im->name, "%s", name);
    return NOERROR;
}

/* Fills the address and length; copies the data too when the caller gives a buffer. */
uint32_t STDFUFILES_GetImageElement(void *hImage, uint32_t rank, DFUIMAGEELEMENT *e)
{
    Image *im = hImage;
    if (!im || rank >= im->count)
        return FILES_BADPARAMETER;
    e->dwAddress = im->el[rank].addr;
    e->dwDataLength = im->el[rank].size;
    if (e->Data)
        memcpy(e->Data, im->el[rank].data, im->el[rank].size);
    return NOERROR;
}

uint32_t STDFUFILES_GetImageSize(void *hImage)
{
    Image *im = hImage;
    uint32_t size = 0;
    for (uint32_t i = 0; im && i < im->count; i++)
        size += im->el[i].size;
    return size;
}

/* ---------------------------------------------------------------- the simulated device */

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static uint8_t *flash;
static uint32_t flash_size;

static int is_device(const char *path)
{
    size_t n = (size_t)(strrchr(DEVICE_PATH, '#') - DEVICE_PATH + 1);
    return path && strncasecmp(path, DEVICE_PATH, n) == 0;
}

/* Brings the flash to the size the setting asks for (a new device when it changes). Under lock. */
static void device(void)
{
    const char *s = getenv("STDFU_STUB_FLASH_SIZE");
    uint32_t size = s && *s ? (uint32_t)strtoul(s, NULL, 0) / SECTOR * SECTOR : 262144;
    if (size < SECTOR)
        size = SECTOR;
    if (flash && size == flash_size)
        return;
    free(flash);
    flash = malloc(size);
    flash_size = size;
    memset(flash, 0xFF, size);
    const char *file = getenv("STDFU_STUB_FLASH_FILE");
    FILE *fp = file && *file ? fopen(file, "rb") : NULL;
    if (fp) {
        size_t got = fread(flash, 1, size, fp);
        (void)got;
        fclose(fp);
    }
}

static void save_flash(void)
{
    const char *file = getenv("STDFU_STUB_FLASH_FILE");
    FILE *fp = file && *file ? fopen(file, "wb") : NULL;
    if (fp) {
        fwrite(flash, 1, flash_size, fp);
        fclose(fp);
    }
}

uint32_t STDFU_Open(const char *szDevicePath, void **phDevice)
{
    if (!is_device(szDevicePath))
        return STDFU_OPENDRIVERERROR;
    *phDevice = (void *)DEVICE_PATH;
    return NOERROR;
}

uint32_t STDFU_Close(void **phDevice)
{
    if (!phDevice || !*phDevice)
        return STDFU_BADPARAMETER;
    *phDevice = NULL;
    return NOERROR;
}

uint32_t STDFU_GetDeviceDescriptor(void **phDevice, USB_DEVICE_DESCRIPTOR *d)
{
    if (!phDevice || !*phDevice)
        return STDFU_BADPARAMETER;
    USB_DEVICE_DESCRIPTOR desc = { 18, 1, 0x0200, 0, 0, 0, 64, 0x0483, 0xDF11, 0x0200, 1, 2, 3, 1 };
    *d = desc;
    return NOERROR;
}

/* Download, upload and will-detach capable, DfuSe protocol 1.1a. */
uint32_t STDFU_GetDFUDescriptor(void **phDevice, uint32_t *pDFUInterfaceNum, uint32_t *pNbOfAlternates,
                                DFU_FUNCTIONAL_DESCRIPTOR *d)
{
    if (!phDevice || !*phDevice)
        return STDFU_BADPARAMETER;
    DFU_FUNCTIONAL_DESCRIPTOR desc = { 9, 0x21, 0x0B, 255, TRANSFER, 0x011A };
    *d = desc;
    *pDFUInterfaceNum = 0;
    *pNbOfAlternates = 1;
    return NOERROR;
}

uint32_t STDFUPRT_CreateMappingFromDevice(const char *szDevLink, MAPPING **pMapping, uint32_t *pNbAlternates)
{
    if (!is_device(szDevLink))
        return PRT_BADPARAMETER;
    pthread_mutex_lock(&lock);
    device();
    uint32_t n = flash_size / SECTOR, boot = BOOTLOADER / SECTOR < n ? BOOTLOADER / SECTOR : n;
    pthread_mutex_unlock(&lock);
    MAPPING *m = calloc(1, sizeof *m);
    m->nAlternate = 0;
    /* Sector types: 1 readable, 2 erasable, 4 writable (letters a to g); the bootloader's are 0. */
    snprintf(m->name, sizeof m->name, "@Internal Flash  /0x%08X/%u*%03uK,%u*%03uKg", FLASH_BASE,
             boot, SECTOR / 1024, n - boot, SECTOR / 1024);
    m->NbSectors = n;
    m->pSectors = calloc(n, sizeof(MAPPINGSECTOR));
    for (uint32_t i = 0; i < n; i++) {
        MAPPINGSECTOR s = { FLASH_BASE + i * SECTOR, FLASH_BASE + i * SECTOR, i, SECTOR, i < boot ? 0 : 7, 1 };
        m->pSectors[i] = s;
    }
    *pMapping = m;
    *pNbAlternates = 1;
    return NOERROR;
}

uint32_t STDFUPRT_DestroyMapping(MAPPING **pMapping)
{
    if (!pMapping || !*pMapping)
        return PRT_BADPARAMETER;
    free((*pMapping)->pSectors);
    free(*pMapping);
    *pMapping = NULL;
    return NOERROR;
}

/* ---------------------------------------------------------------- operations */

typedef struct Op {
    uint32_t code, error;
    int stop;
    pthread_t thread;
    DFUThreadContext ctx;   /* a copy: the caller's context only lives for the call */
    struct Op *next;
} Op;
static Op *ops;
static uint32_t next_code = 1;

static Op *find_op(uint32_t code)
{
    Op *o = ops;
    while (o && o->code != code)
        o = o->next;
    return o;
}

/* Fails the operation as a device would: status errADDRESS, state dfuERROR. Under lock. */
static void fail(Op *o)
{
    o->ctx.LastDFUStatus.bStatus = 8;
    o->ctx.LastDFUStatus.bState = 10;
    o->ctx.ErrorCode = o->error = PRT_DFUERROR;
}

static void *run(void *arg)
{
    Op *o = arg;
    Image *im = o->ctx.hImage;
    uint32_t op = o->ctx.Operation, total = 0, done = 0;
    uint32_t count = op == OP_RETURN ? 0 : im->count;

    pthread_mutex_lock(&lock);
    device();
    o->ctx.LastDFUStatus.bState = op == OP_UPLOAD ? 9 : 5;
    /* An erase of an image with no element erases every sector. */
    int all = op == OP_ERASE && count == 0;
    for (uint32_t i = 0; i < count; i++)
        total += im->el[i].size;
    if (all)
        total = flash_size;
    for (uint32_t i = 0; (i < count || (all && i == 0)) && !o->error; i++) {
        uint32_t addr = all ? FLASH_BASE : im->el[i].addr, size = all ? flash_size : im->el[i].size;
        if (addr < FLASH_BASE || (uint64_t)addr - FLASH_BASE + size > flash_size) {
            fail(o);
            break;
        }
        /* An erase works on whole sectors, from the one holding the first byte. */
        uint32_t start = addr - FLASH_BASE, end = start + size, step = op == OP_ERASE ? SECTOR : TRANSFER;
        if (op == OP_ERASE)
            start = start / SECTOR * SECTOR;
        for (uint32_t at = start; at < end && !o->stop; at += step) {
            uint32_t n = end - at < step ? end - at : step;
            uint8_t *data = op == OP_ERASE ? NULL : im->el[i].data + (at - (addr - FLASH_BASE));
            if (op == OP_ERASE)
                memset(flash + at, 0xFF, SECTOR);
            else if (op == OP_UPGRADE)
                for (uint32_t k = 0; k < n; k++)
                    flash[at + k] &= data[k];   /* programming only clears bits */
            else
                memcpy(data, flash + at, n);
            done += n;
            o->ctx.CurrentImageElement = i;
            o->ctx.CurrentAddress = FLASH_BASE + at;
            o->ctx.CurrentLength = n;
            o->ctx.CurrentNBlock++;
            o->ctx.Percent = (uint8_t)(done >= total ? 99 : (uint64_t)done * 99 / total);
            pthread_mutex_unlock(&lock);
            usleep(500);
            pthread_mutex_lock(&lock);
        }
    }
    if (!o->error && !o->stop) {
        if (op == OP_ERASE || op == OP_UPGRADE)
            save_flash();
        o->ctx.LastDFUStatus.bState = 2;
        o->ctx.Percent = 100;
    }
    pthread_mutex_unlock(&lock);
    return NULL;
}

uint32_t STDFUPRT_LaunchOperation(DFUThreadContext *pContext, uint32_t *pOperation)
{
    uint32_t op = pContext->Operation;
    if (op < OP_RETURN || op > OP_UPGRADE || (op != OP_RETURN && !pContext->hImage) || !is_device(pContext->szDevLink))
        return PRT_BADPARAMETER;
    Op *o = calloc(1, sizeof *o);
    o->ctx = *pContext;
    o->ctx.Percent = 0;
    pthread_mutex_lock(&lock);
    o->code = next_code++;
    o->next = ops;
    ops = o;
    pthread_create(&o->thread, NULL, run, o);
    pthread_mutex_unlock(&lock);
    *pOperation = o->code;
    return NOERROR;
}

uint32_t STDFUPRT_GetOperationStatus(uint32_t code, DFUThreadContext *pContext)
{
    pthread_mutex_lock(&lock);
    Op *o = find_op(code);
    uint32_t res = o ? (o->error ? o->error : NOERROR) : PRT_BADPARAMETER;
    if (o)
        *pContext = o->ctx;
    pthread_mutex_unlock(&lock);
    return res;
}

/* Stops the operation and gives its last context; an unknown code leaves the context alone. */
uint32_t STDFUPRT_StopOperation(uint32_t code, DFUThreadContext *pLastContext)
{
    pthread_mutex_lock(&lock);
    Op **link = &ops;
    while (*link && (*link)->code != code)
        link = &(*link)->next;
    Op *o = *link;
    if (o) {
        *link = o->next;
        o->stop = 1;
    }
    pthread_mutex_unlock(&lock);
    if (!o)
        return PRT_BADPARAMETER;
    pthread_join(o->thread, NULL);
    if (pLastContext)
        *pLastContext = o->ctx;
    free(o);
    return NOERROR;
}

/* ---------------------------------------------------------------- hid.dll and setupapi.dll */

void HidD_GetHidGuid(GUID *HidGuid)
{
    *HidGuid = GUID_HID;
}

typedef struct { GUID guid; } DevInfoSet;

void *SetupDiGetClassDevs(const GUID *ClassGuid, void *Enumerator, void *hwndParent, int32_t Flags)
{
    DevInfoSet *set = calloc(1, sizeof *set);
    set->guid = *ClassGuid;
    return set;
}

int32_t SetupDiEnumDeviceInterfaces(void *DeviceInfoSet, void *DeviceInfoData, const GUID *InterfaceClassGuid,
                                    uint32_t MemberIndex, SP_DEVICE_INTERFACE_DATA *d)
{
    if (!DeviceInfoSet || MemberIndex != 0 || memcmp(InterfaceClassGuid, &GUID_DFU_JALBEVIO, sizeof(GUID)) != 0)
        return 0;
    d->InterfaceClassGuid = *InterfaceClassGuid;
    d->Flags = 1;
    return 1;
}

int32_t SetupDiGetDeviceInterfaceDetail(void *DeviceInfoSet, SP_DEVICE_INTERFACE_DATA *d,
                                        SP_DEVICE_INTERFACE_DETAIL_DATA *detail, uint32_t size,
                                        uint32_t *RequiredSize, SP_DEVINFO_DATA *info)
{
    uint32_t need = (uint32_t)(sizeof(uint32_t) + sizeof DEVICE_PATH);
    if (RequiredSize)
        *RequiredSize = need;
    if (!DeviceInfoSet || !detail || size < need)
        return 0;
    memcpy(detail->DevicePath, DEVICE_PATH, sizeof DEVICE_PATH);
    if (info) {
        info->ClassGuid = d->InterfaceClassGuid;
        info->DevInst = 1;
    }
    return 1;
}

int32_t SetupDiDestroyDeviceInfoList(void *DeviceInfoSet)
{
    if (DeviceInfoSet && DeviceInfoSet != (void *)-1)
        free(DeviceInfoSet);
    return 1;
}
