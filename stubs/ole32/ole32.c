/*
 * Stand-in for Windows' structured-storage entry points (ole32.dll), which do not exist on this
 * platform: StgIsStorageFile, StgOpenStorageEx and the IStorage/IStream objects that
 * Autodesk.Revit.IO calls through Mono's COM interop, read-only, over a compound-file reader
 * (header, FAT with DIFAT, mini FAT and mini stream, directory tree). Slots that the callers
 * never use answer E_NOTIMPL. Mapped in by the <dllmap> in Autodesk.Revit.IO.dll.config.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <errno.h>

typedef int32_t HRESULT;
typedef uint16_t WCHAR;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define S_OK                 ((HRESULT)0)
#define S_FALSE              ((HRESULT)1)
#define E_NOTIMPL            ((HRESULT)0x80004001)
#define E_NOINTERFACE        ((HRESULT)0x80004002)
#define E_POINTER            ((HRESULT)0x80004003)
#define E_OUTOFMEMORY        ((HRESULT)0x8007000E)
#define STG_E_FILENOTFOUND   ((HRESULT)0x80030002)
#define STG_E_PATHNOTFOUND   ((HRESULT)0x80030003)
#define STG_E_ACCESSDENIED   ((HRESULT)0x80030005)
#define STG_E_READFAULT      ((HRESULT)0x8003001E)
#define STG_E_FILEALREADYEXISTS ((HRESULT)0x80030050)
#define STG_E_DOCFILECORRUPT ((HRESULT)0x80030109)

#define NOSTREAM   0xFFFFFFFFu
#define ENDOFCHAIN 0xFFFFFFFEu
#define OBJ_STORAGE 1
#define OBJ_STREAM  2
#define OBJ_ROOT    5
#define STATFLAG_NONAME 1

static const uint8_t SIGNATURE[8] = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

/* ---------------------------------------------------------------- compound file ---------- */

typedef struct {
    WCHAR name[32];
    uint8_t type;
    uint32_t left, right, child, start;
    uint64_t size;
    GUID clsid;
    uint32_t stateBits;
    uint64_t ctime, mtime;
} DirEntry;

typedef struct {
    int refs;
    FILE *file;
    uint32_t sectorSize, miniSectorSize, miniCutoff;
    uint32_t *fat, fatCount;
    uint32_t *miniFat, miniFatCount;
    DirEntry *dir;
    uint32_t dirCount;
    uint8_t *miniStream;      /* the root entry's stream, read whole */
    uint64_t miniStreamSize;
} Document;

static uint32_t le32(const uint8_t *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }
static uint16_t le16(const uint8_t *p) { return (uint16_t)(p[0] | p[1] << 8); }
static uint64_t le64(const uint8_t *p) { return le32(p) | (uint64_t)le32(p + 4) << 32; }

static int ReadSector(Document *doc, uint32_t sector, uint8_t *buf)
{
    if (fseeko(doc->file, (off_t)(sector + 1) * doc->sectorSize, SEEK_SET) != 0)
        return 0;
    return fread(buf, 1, doc->sectorSize, doc->file) == doc->sectorSize;
}

/* Reads a whole chain of regular sectors into a new buffer; *length gets its byte count. */
static uint8_t *ReadChain(Document *doc, uint32_t start, uint64_t *length)
{
    uint64_t cap = 0, len = 0;
    uint8_t *buf = NULL;
    uint32_t guard = 0;
    for (uint32_t s = start; s != ENDOFCHAIN; s = doc->fat[s]) {
        if (s >= doc->fatCount || ++guard > doc->fatCount) { free(buf); return NULL; }
        if (len + doc->sectorSize > cap) {
            cap = cap ? cap * 2 : doc->sectorSize * 8;
            uint8_t *grown = realloc(buf, cap);
            if (!grown) { free(buf); return NULL; }
            buf = grown;
        }
        if (!ReadSector(doc, s, buf + len)) { free(buf); return NULL; }
        len += doc->sectorSize;
    }
    *length = len;
    return buf ? buf : malloc(1);
}

static void ReleaseDocument(Document *doc)
{
    if (--doc->refs > 0)
        return;
    if (doc->file) fclose(doc->file);
    free(doc->fat); free(doc->miniFat); free(doc->dir); free(doc->miniStream);
    free(doc);
}

static HRESULT LoadDocument(FILE *file, Document **result)
{
    uint8_t header[512];
    Document *doc = calloc(1, sizeof(Document));
    HRESULT hr = STG_E_DOCFILECORRUPT;
    uint8_t *sector = NULL, *bytes = NULL;
    uint64_t length;

    if (!doc) { fclose(file); return E_OUTOFMEMORY; }
    doc->refs = 1;
    doc->file = file;
    if (fread(header, 1, sizeof header, file) != sizeof header || memcmp(header, SIGNATURE, 8) != 0) {
        hr = STG_E_FILEALREADYEXISTS;   /* what Windows answers for a file that is no storage */
        goto fail;
    }
    uint16_t sectorShift = le16(header + 0x1E), miniShift = le16(header + 0x20);
    if (sectorShift != 9 && sectorShift != 12)
        goto fail;
    doc->sectorSize = 1u << sectorShift;
    doc->miniSectorSize = 1u << miniShift;
    doc->miniCutoff = le32(header + 0x38);
    uint32_t fatSectors = le32(header + 0x2C), firstDir = le32(header + 0x30);
    uint32_t firstMiniFat = le32(header + 0x3C), miniFatSectors = le32(header + 0x40);
    uint32_t difat = le32(header + 0x44), difatSectors = le32(header + 0x48);
    uint32_t perSector = doc->sectorSize / 4;

    /* the FAT, from the 109 header entries of the DIFAT and then its own sector chain */
    doc->fatCount = fatSectors * perSector;
    doc->fat = malloc((size_t)doc->fatCount * 4 + 4);
    sector = malloc(doc->sectorSize);
    if (!doc->fat || !sector) { hr = E_OUTOFMEMORY; goto fail; }
    uint32_t loaded = 0;
    for (uint32_t i = 0; i < 109 && loaded < fatSectors; i++, loaded++) {
        if (!ReadSector(doc, le32(header + 0x4C + 4 * i), (uint8_t *)(doc->fat + loaded * perSector)))
            goto fail;
    }
    for (uint32_t d = 0; d < difatSectors && loaded < fatSectors; d++) {
        if (!ReadSector(doc, difat, sector))
            goto fail;
        for (uint32_t i = 0; i < perSector - 1 && loaded < fatSectors; i++, loaded++) {
            if (!ReadSector(doc, le32(sector + 4 * i), (uint8_t *)(doc->fat + loaded * perSector)))
                goto fail;
        }
        difat = le32(sector + 4 * (perSector - 1));
    }
    if (loaded < fatSectors)
        goto fail;
    for (uint32_t i = 0; i < doc->fatCount; i++)
        doc->fat[i] = le32((uint8_t *)(doc->fat + i));

    /* the directory */
    bytes = ReadChain(doc, firstDir, &length);
    if (!bytes || length < 128)
        goto fail;
    doc->dirCount = (uint32_t)(length / 128);
    doc->dir = calloc(doc->dirCount, sizeof(DirEntry));
    if (!doc->dir) { hr = E_OUTOFMEMORY; goto fail; }
    for (uint32_t i = 0; i < doc->dirCount; i++) {
        const uint8_t *e = bytes + 128 * i;
        DirEntry *d = doc->dir + i;
        uint16_t nameBytes = le16(e + 64);
        for (int c = 0; c < 32 && 2 * c + 2 <= nameBytes; c++)
            d->name[c] = le16(e + 2 * c);
        d->name[31] = 0;
        d->type = e[66];
        d->left = le32(e + 68); d->right = le32(e + 72); d->child = le32(e + 76);
        d->clsid.d1 = le32(e + 80); d->clsid.d2 = le16(e + 84); d->clsid.d3 = le16(e + 86);
        memcpy(d->clsid.d4, e + 88, 8);
        d->stateBits = le32(e + 96);
        d->ctime = le64(e + 100); d->mtime = le64(e + 108);
        d->start = le32(e + 116);
        d->size = doc->sectorSize == 512 ? le32(e + 120) : le64(e + 120);
    }
    free(bytes); bytes = NULL;
    if (doc->dir[0].type != OBJ_ROOT)
        goto fail;

    /* the mini FAT and the mini stream held by the root entry */
    if (miniFatSectors > 0) {
        bytes = ReadChain(doc, firstMiniFat, &length);
        if (!bytes) goto fail;
        doc->miniFatCount = (uint32_t)(length / 4);
        doc->miniFat = malloc(length);
        if (!doc->miniFat) { hr = E_OUTOFMEMORY; goto fail; }
        for (uint32_t i = 0; i < doc->miniFatCount; i++)
            doc->miniFat[i] = le32(bytes + 4 * i);
        free(bytes); bytes = NULL;
    }
    if (doc->dir[0].start != ENDOFCHAIN && doc->dir[0].size > 0) {
        doc->miniStream = ReadChain(doc, doc->dir[0].start, &doc->miniStreamSize);
        if (!doc->miniStream) goto fail;
    }
    free(sector);
    *result = doc;
    return S_OK;

fail:
    free(sector); free(bytes);
    ReleaseDocument(doc);
    return hr;
}

/* Reads one stream's contents whole; small streams come from the mini stream. */
static uint8_t *ReadStreamData(Document *doc, const DirEntry *entry)
{
    uint8_t *data = malloc(entry->size ? entry->size : 1);
    if (!data)
        return NULL;
    if (entry->size >= doc->miniCutoff) {
        uint64_t length;
        uint8_t *chain = ReadChain(doc, entry->start, &length);
        if (!chain || length < entry->size) { free(chain); free(data); return NULL; }
        memcpy(data, chain, entry->size);
        free(chain);
        return data;
    }
    uint64_t done = 0;
    uint32_t guard = 0;
    for (uint32_t s = entry->start; done < entry->size; s = doc->miniFat[s]) {
        uint64_t offset = (uint64_t)s * doc->miniSectorSize;
        if (s >= doc->miniFatCount || ++guard > doc->miniFatCount
            || offset + doc->miniSectorSize > doc->miniStreamSize) { free(data); return NULL; }
        uint64_t n = entry->size - done < doc->miniSectorSize ? entry->size - done : doc->miniSectorSize;
        memcpy(data + done, doc->miniStream + offset, n);
        done += n;
    }
    return data;
}

static WCHAR FoldCase(WCHAR c) { return (c >= 'a' && c <= 'z') ? (WCHAR)(c - 32) : c; }

static int SameName(const WCHAR *a, const WCHAR *b)
{
    for (; *a && *b; a++, b++)
        if (FoldCase(*a) != FoldCase(*b))
            return 0;
    return *a == *b;
}

/* Walks the red-black tree of one storage's children looking for a name. */
static uint32_t FindChild(Document *doc, uint32_t node, const WCHAR *name, int depth)
{
    if (node == NOSTREAM || node >= doc->dirCount || depth > 64)
        return NOSTREAM;
    if (SameName(doc->dir[node].name, name))
        return node;
    uint32_t found = FindChild(doc, doc->dir[node].left, name, depth + 1);
    return found != NOSTREAM ? found : FindChild(doc, doc->dir[node].right, name, depth + 1);
}

/* ---------------------------------------------------------------- COM objects ------------ */

typedef struct {
    void *pwcsName;
    uint32_t type;
    uint64_t cbSize;
    uint64_t mtime, ctime, atime;
    uint32_t grfMode, grfLocksSupported;
    GUID clsid;
    uint32_t grfStateBits, reserved;
} STATSTG;

static const GUID IID_IUnknown = { 0x00000000, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IStorage = { 0x0000000B, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IStream  = { 0x0000000C, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_ISequentialStream = { 0x0C733A30, 0x2A1C, 0x11CE, { 0xAD, 0xE5, 0x00, 0xAA, 0x00, 0x44, 0x77, 0x3D } };

typedef HRESULT (*Method)();

typedef struct {
    const Method *vtbl;
    int refs;
    Document *doc;
    uint32_t entry;
    uint32_t mode;
    uint8_t *data;      /* streams only: the contents, read when opened */
    uint64_t position;
} Object;

static HRESULT NotImplemented() { return E_NOTIMPL; }

static uint32_t AddRef(Object *self) { return (uint32_t)++self->refs; }

static uint32_t Release(Object *self)
{
    int refs = --self->refs;
    if (refs == 0) {
        ReleaseDocument(self->doc);
        free(self->data);
        free(self);
    }
    return (uint32_t)refs;
}

static void FillStat(Object *self, STATSTG *stat, uint32_t flag)
{
    const DirEntry *e = self->doc->dir + self->entry;
    memset(stat, 0, sizeof *stat);
    if (!(flag & STATFLAG_NONAME)) {
        size_t n = 0;
        while (e->name[n]) n++;
        WCHAR *name = malloc((n + 1) * sizeof(WCHAR));   /* freed by the caller's CoTaskMemFree */
        if (name) { memcpy(name, e->name, (n + 1) * sizeof(WCHAR)); stat->pwcsName = name; }
    }
    stat->type = e->type == OBJ_ROOT ? OBJ_STORAGE : e->type;
    stat->cbSize = e->type == OBJ_STREAM ? e->size : 0;
    stat->mtime = e->mtime;
    stat->ctime = e->ctime;
    stat->grfMode = self->mode;
    stat->clsid = e->clsid;
    stat->grfStateBits = e->stateBits;
}

static const Method StorageVtbl[];
static const Method StreamVtbl[];

static Object *NewObject(const Method *vtbl, Document *doc, uint32_t entry, uint32_t mode)
{
    Object *obj = calloc(1, sizeof(Object));
    if (!obj)
        return NULL;
    obj->vtbl = vtbl;
    obj->refs = 1;
    obj->doc = doc;
    doc->refs++;
    obj->entry = entry;
    obj->mode = mode;
    return obj;
}

static HRESULT QueryInterface(Object *self, const GUID *riid, void **out)
{
    if (!out)
        return E_POINTER;
    int isStorage = self->vtbl == StorageVtbl;
    if (memcmp(riid, &IID_IUnknown, sizeof(GUID)) == 0
        || (isStorage && memcmp(riid, &IID_IStorage, sizeof(GUID)) == 0)
        || (!isStorage && (memcmp(riid, &IID_IStream, sizeof(GUID)) == 0
                           || memcmp(riid, &IID_ISequentialStream, sizeof(GUID)) == 0))) {
        AddRef(self);
        *out = self;
        return S_OK;
    }
    *out = NULL;
    return E_NOINTERFACE;
}

/* IStorage::OpenStream(name, reserved1, grfMode, reserved2, out stream) */
static HRESULT Storage_OpenStream(Object *self, const WCHAR *name, void *reserved1, uint32_t mode,
                                  uint32_t reserved2, Object **out)
{
    if (!out)
        return E_POINTER;
    *out = NULL;
    uint32_t found = FindChild(self->doc, self->doc->dir[self->entry].child, name, 0);
    if (found == NOSTREAM || self->doc->dir[found].type != OBJ_STREAM)
        return STG_E_FILENOTFOUND;
    Object *stream = NewObject(StreamVtbl, self->doc, found, mode);
    if (!stream)
        return E_OUTOFMEMORY;
    stream->data = ReadStreamData(self->doc, self->doc->dir + found);
    if (!stream->data) {
        Release(stream);
        return STG_E_READFAULT;
    }
    *out = stream;
    return S_OK;
}

/* IStorage::OpenStorage(name, priority, grfMode, snbExclude, reserved, out storage) */
static HRESULT Storage_OpenStorage(Object *self, const WCHAR *name, void *priority, uint32_t mode,
                                   void *exclude, uint32_t reserved, Object **out)
{
    if (!out)
        return E_POINTER;
    *out = NULL;
    uint32_t found = FindChild(self->doc, self->doc->dir[self->entry].child, name, 0);
    if (found == NOSTREAM || self->doc->dir[found].type != OBJ_STORAGE)
        return STG_E_FILENOTFOUND;
    *out = NewObject(StorageVtbl, self->doc, found, mode);
    return *out ? S_OK : E_OUTOFMEMORY;
}

/* A read-only storage has nothing to write back. */
static HRESULT Storage_Commit(Object *self, uint32_t flags) { return S_OK; }

static HRESULT Object_Stat(Object *self, STATSTG *stat, uint32_t flag)
{
    if (!stat)
        return E_POINTER;
    FillStat(self, stat, flag);
    return S_OK;
}

/* ISequentialStream::Read(buffer, count, out read) */
static HRESULT Stream_Read(Object *self, void *buffer, uint32_t count, uint32_t *read)
{
    uint64_t size = self->doc->dir[self->entry].size;
    uint64_t left = self->position < size ? size - self->position : 0;
    uint32_t n = left < count ? (uint32_t)left : count;
    memcpy(buffer, self->data + self->position, n);
    self->position += n;
    if (read)
        *read = n;
    return S_OK;
}

static const Method StorageVtbl[] = {
    (Method)QueryInterface, (Method)AddRef, (Method)Release,
    NotImplemented,                 /* CreateStream */
    (Method)Storage_OpenStream,
    NotImplemented,                 /* CreateStorage */
    (Method)Storage_OpenStorage,
    NotImplemented,                 /* CopyTo */
    NotImplemented,                 /* MoveElementTo */
    (Method)Storage_Commit,
    NotImplemented,                 /* Revert */
    NotImplemented,                 /* EnumElements */
    NotImplemented,                 /* DestroyElement */
    NotImplemented,                 /* RenameElement */
    NotImplemented,                 /* SetElementTimes */
    NotImplemented,                 /* SetClass */
    NotImplemented,                 /* SetStateBits */
    (Method)Object_Stat,
};

static const Method StreamVtbl[] = {
    (Method)QueryInterface, (Method)AddRef, (Method)Release,
    (Method)Stream_Read,
    NotImplemented,                 /* Write */
    NotImplemented,                 /* Seek */
    NotImplemented,                 /* SetSize */
    NotImplemented,                 /* CopyTo */
    NotImplemented,                 /* Commit */
    NotImplemented,                 /* Revert */
    NotImplemented,                 /* LockRegion */
    NotImplemented,                 /* UnlockRegion */
    (Method)Object_Stat,
    NotImplemented,                 /* Clone */
};

/* ---------------------------------------------------------------- entry points ----------- */

/* Opens a path given in UTF-16, as Windows' wide-character functions take it. */
static FILE *OpenWide(const WCHAR *path)
{
    char utf8[4096];
    size_t n = 0;
    for (; *path && n + 4 < sizeof utf8; path++) {
        uint32_t c = *path;
        if (c >= 0xD800 && c < 0xDC00 && path[1] >= 0xDC00 && path[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++path - 0xDC00);
        if (c < 0x80) utf8[n++] = (char)c;
        else if (c < 0x800) { utf8[n++] = (char)(0xC0 | c >> 6); utf8[n++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { utf8[n++] = (char)(0xE0 | c >> 12); utf8[n++] = (char)(0x80 | (c >> 6 & 0x3F)); utf8[n++] = (char)(0x80 | (c & 0x3F)); }
        else { utf8[n++] = (char)(0xF0 | c >> 18); utf8[n++] = (char)(0x80 | (c >> 12 & 0x3F)); utf8[n++] = (char)(0x80 | (c >> 6 & 0x3F)); utf8[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    utf8[n] = 0;
    return fopen(utf8, "rb");
}

HRESULT StgIsStorageFile(const WCHAR *path)
{
    uint8_t head[8];
    FILE *file = path ? OpenWide(path) : NULL;
    if (!file)
        return errno == EACCES ? STG_E_ACCESSDENIED : STG_E_FILENOTFOUND;
    size_t n = fread(head, 1, sizeof head, file);
    fclose(file);
    return n == sizeof head && memcmp(head, SIGNATURE, 8) == 0 ? S_OK : S_FALSE;
}

HRESULT StgOpenStorageEx(const WCHAR *path, uint32_t mode, uint32_t format, uint32_t attrs,
                         void *options, void *reserved, const GUID *riid, void **out)
{
    Document *doc;
    if (!out)
        return E_POINTER;
    *out = NULL;
    FILE *file = path ? OpenWide(path) : NULL;
    if (!file)
        return errno == EACCES ? STG_E_ACCESSDENIED : STG_E_FILENOTFOUND;
    HRESULT hr = LoadDocument(file, &doc);
    if (hr != S_OK)
        return hr;
    Object *root = NewObject(StorageVtbl, doc, 0, mode);
    ReleaseDocument(doc);
    if (!root)
        return E_OUTOFMEMORY;
    hr = QueryInterface(root, riid, out);
    Release(root);
    return hr;
}
