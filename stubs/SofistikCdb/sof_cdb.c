/*
 * Stand-in for the SOFiSTiK CDB library, written for this project: the small set of
 * functions that ALNOVIO.GH.Core.CdbWrapper imports, doing the real work on a plain file.
 *
 * A CDB file here is a sequence of records, each int32 kwh, int32 kwl, int32 n, then n bytes
 * of the record, little-endian, nothing else. The records of one key (kwh, kwl) keep their
 * file order. A file whose last record runs past its end is refused at open.
 *
 * Reading: each database keeps one cursor. cdb_get on the key read last returns its next
 * record; at the end of the key it returns 1 and the key reads again from its first record.
 * A read of another key starts that key at its first record.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define CDB_MAX 64

typedef struct { int kwh, kwl, count, cap; long *offs; } Key;

typedef struct {
    unsigned char *data;
    long size;
    Key *keys;
    int nkeys, capkeys;
    int unit;
    int cur;     /* index of the key read last, -1 none */
    int pos;     /* next record of that key */
    int curkwh, curkwl;
} Db;

static Db *dbs[CDB_MAX];

static int rd32(const unsigned char *p)
{
    return (int)((unsigned)p[0] | ((unsigned)p[1] << 8) | ((unsigned)p[2] << 16) | ((unsigned)p[3] << 24));
}

static int find_key(Db *db, int kwh, int kwl)
{
    for (int i = 0; i < db->nkeys; i++)
        if (db->keys[i].kwh == kwh && db->keys[i].kwl == kwl) return i;
    return -1;
}

static void free_db(Db *db)
{
    if (!db) return;
    for (int i = 0; i < db->nkeys; i++) free(db->keys[i].offs);
    free(db->keys);
    free(db->data);
    free(db);
}

static int add_record(Db *db, int kwh, int kwl, long off)
{
    int k = find_key(db, kwh, kwl);
    if (k < 0) {
        if (db->nkeys == db->capkeys) {
            int nc = db->capkeys ? db->capkeys * 2 : 16;
            Key *nk = realloc(db->keys, nc * sizeof(Key));
            if (!nk) return -1;
            db->keys = nk; db->capkeys = nc;
        }
        k = db->nkeys++;
        db->keys[k] = (Key){ kwh, kwl, 0, 0, NULL };
    }
    Key *key = &db->keys[k];
    if (key->count == key->cap) {
        int nc = key->cap ? key->cap * 2 : 8;
        long *no = realloc(key->offs, nc * sizeof(long));
        if (!no) return -1;
        key->offs = no; key->cap = nc;
    }
    key->offs[key->count++] = off;
    return 0;
}

/* Opens a database file under the given unit number. Returns a handle >= 1, or
 * -1 the file cannot be read, -2 a record runs past the end of the file,
 * -3 out of memory or too many open databases. */
int cdb_open(const char *path, int unit)
{
    int h = 0;
    while (h < CDB_MAX && dbs[h]) h++;
    if (h == CDB_MAX) return -3;
    FILE *f = fopen(path, "rb");
    if (!f) return -1;
    Db *db = calloc(1, sizeof(Db));
    if (!db) { fclose(f); return -3; }
    fseek(f, 0, SEEK_END);
    db->size = ftell(f);
    fseek(f, 0, SEEK_SET);
    db->data = malloc(db->size > 0 ? db->size : 1);
    if (!db->data || (db->size > 0 && fread(db->data, 1, db->size, f) != (size_t)db->size)) {
        int rc = db->data ? -1 : -3;
        fclose(f); free_db(db); return rc;
    }
    fclose(f);
    long p = 0;
    while (p < db->size) {
        if (db->size - p < 12) { free_db(db); return -2; }
        int kwh = rd32(db->data + p), kwl = rd32(db->data + p + 4), n = rd32(db->data + p + 8);
        if (n < 0 || n > db->size - p - 12) { free_db(db); return -2; }
        if (add_record(db, kwh, kwl, p) != 0) { free_db(db); return -3; }
        p += 12 + n;
    }
    db->unit = unit;
    db->cur = -1;
    dbs[h] = db;
    return h + 1;
}

void cdb_close(int handle)
{
    if (handle < 1 || handle > CDB_MAX) return;
    free_db(dbs[handle - 1]);
    dbs[handle - 1] = NULL;
}

static Db *get_db(int handle)
{
    return handle >= 1 && handle <= CDB_MAX ? dbs[handle - 1] : NULL;
}

/* Copies the next record of key (kwh, kwl) into buf (at most cap bytes; *len gets the
 * bytes copied). Returns 0 for a record, 1 at the end of the key, 2 when the file has no
 * such key, -1 for a bad handle. */
int cdb_get(int handle, int kwh, int kwl, void *buf, int cap, int *len)
{
    Db *db = get_db(handle);
    *len = 0;
    if (!db) return -1;
    if (db->cur < 0 || db->curkwh != kwh || db->curkwl != kwl) {
        db->cur = find_key(db, kwh, kwl);
        db->curkwh = kwh; db->curkwl = kwl;
        db->pos = 0;
    }
    if (db->cur < 0) return 2;
    Key *key = &db->keys[db->cur];
    if (db->pos >= key->count) { db->pos = 0; return 1; }
    const unsigned char *rec = db->data + key->offs[db->pos++];
    int n = rd32(rec + 8);
    if (n > cap) n = cap;
    memcpy(buf, rec + 12, n);
    *len = n;
    return 0;
}

/* Number of distinct keys, and the i-th key in order of first appearance. */
int cdb_key_count(int handle)
{
    Db *db = get_db(handle);
    return db ? db->nkeys : -1;
}

int cdb_key_at(int handle, int i, int *kwh, int *kwl)
{
    Db *db = get_db(handle);
    if (!db || i < 0 || i >= db->nkeys) return -1;
    *kwh = db->keys[i].kwh;
    *kwl = db->keys[i].kwl;
    return 0;
}
