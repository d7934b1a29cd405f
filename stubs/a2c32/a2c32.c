/*
 * Stand-in for a2c32.dll, the commercial Windows library that src/Program.cs imports and that
 * can't be had here. It reads shapefiles through shapelib. Its unlock accepts no code, so exec
 * stays locked and translates nothing. Return codes: 1 done, 0 not done.
 */
#include <stdio.h>
#include <shapefil.h>

typedef struct
{
    int shp_type;       /* Shape type                       */
    int nrecords;       /* Number of records                */
    int ndbase_fields;  /* Number of fields in dBASE file   */
    double min[4];      /* xmin, ymin, zmin, mmin           */
    double max[4];      /* xmax, ymax, zmax, mmax           */
} ShapefileTag;

static char alternate_dir[1024];  /* where relative shapefile names are looked for */
static DBFHandle dbf;             /* .dbf of the last info_shapefile */

/* action 1 unlocks with a code, 2 sets the alternate directory, 3 writes the version text */
int init_arcv2cad(char *s, int action)
{
    switch (action)
    {
    case 2:
        snprintf(alternate_dir, sizeof alternate_dir, "%s", s);
        return 1;
    case 3:
        snprintf(s, 255, "a2c32 stand-in 1.0 on shapelib");
        return 1;
    default:  /* the unlock (1) accepts no code */
        return 0;
    }
}

/* translating belongs to an unlocked library */
int exec_arcv2cad(char *s, int i)
{
    return 0;
}

int info_shapefile(char *path, ShapefileTag *tag)
{
    char pathname[2048];
    SHPHandle shp;

    if (alternate_dir[0] && path[0] != '/')
        snprintf(pathname, sizeof pathname, "%s/%s", alternate_dir, path);
    else
        snprintf(pathname, sizeof pathname, "%s", path);
    shp = SHPOpen(pathname, "rb");
    if (shp == NULL)
        return 0;
    SHPGetInfo(shp, &tag->nrecords, &tag->shp_type, tag->min, tag->max);
    SHPClose(shp);

    if (dbf != NULL)
        DBFClose(dbf);
    dbf = DBFOpen(pathname, "rb");
    tag->ndbase_fields = dbf != NULL ? DBFGetFieldCount(dbf) : 0;
    return 1;
}

int info_dbf_field(int index, char *fieldName, char *type, int *length, int *ndec)
{
    if (dbf == NULL || index < 0 || index >= DBFGetFieldCount(dbf))
        return 0;
    DBFGetFieldInfo(dbf, index, fieldName, length, ndec);
    type[0] = DBFGetNativeFieldType(dbf, index);
    type[1] = '\0';
    return 1;
}
