/*
 * Stand-in for the native desktop-layout library LORRINEX_DesktopConfigDLL64.dll, which cannot be
 * had here. Built by gcc into a shared object of that exact file name, so that the view model's
 * DllImports load it. It keeps lists of desktop display definitions and validates a layout:
 * sizes, one primary at (0,0), no overlaps, one connected area.
 */
#include <stdint.h>
#include <stdlib.h>

typedef struct {
    void *_ListPtr;
    uint64_t _ListSz;
    int32_t _ElementTyp;
} PD_SimpleDataList;

typedef struct {
    int32_t _ID, _PosX, _PosY, _Width, _Height, _bPrimary;
} PD_SimpleDesktopDisplayDef;

enum { ElementTyp_DesktopDisplayDef = 12 };

/* return codes of SPValidate other than 1 */
enum { ErrList = -1, ErrSize = -2, ErrPrimary = -3, ErrOverlap = -4, ErrGap = -5 };

int SPCreateDynDataList(PD_SimpleDataList *data, uint64_t qEl, int tEl, int *err)
{
    if (tEl != ElementTyp_DesktopDisplayDef || qEl == 0) {
        *err = 1;
        return 0;
    }
    data->_ListPtr = calloc(qEl, sizeof(PD_SimpleDesktopDisplayDef));
    if (data->_ListPtr == NULL) {
        *err = 2;
        return 0;
    }
    data->_ListSz = qEl;
    data->_ElementTyp = tEl;
    *err = 0;
    return 1;
}

void SPClearDynDataList(PD_SimpleDataList *src)
{
    free(src->_ListPtr);
    src->_ListPtr = NULL;
    src->_ListSz = 0;
}

/* overlap of the ranges [a, a+la) and [b, b+lb) */
static int64_t Shared(int64_t a, int64_t la, int64_t b, int64_t lb)
{
    int64_t lo = a > b ? a : b;
    int64_t hi = (a + la) < (b + lb) ? (a + la) : (b + lb);
    return hi - lo;
}

static int Overlap(const PD_SimpleDesktopDisplayDef *a, const PD_SimpleDesktopDisplayDef *b)
{
    return Shared(a->_PosX, a->_Width, b->_PosX, b->_Width) > 0
        && Shared(a->_PosY, a->_Height, b->_PosY, b->_Height) > 0;
}

/* joined along an edge: touching on one axis, sharing a stretch of the other */
static int Joined(const PD_SimpleDesktopDisplayDef *a, const PD_SimpleDesktopDisplayDef *b)
{
    if ((int64_t)a->_PosX + a->_Width == b->_PosX || (int64_t)b->_PosX + b->_Width == a->_PosX)
        return Shared(a->_PosY, a->_Height, b->_PosY, b->_Height) > 0;
    if ((int64_t)a->_PosY + a->_Height == b->_PosY || (int64_t)b->_PosY + b->_Height == a->_PosY)
        return Shared(a->_PosX, a->_Width, b->_PosX, b->_Width) > 0;
    return 0;
}

int SPValidate(PD_SimpleDataList *dst, int *err)
{
    PD_SimpleDesktopDisplayDef *el = dst->_ListPtr;
    uint64_t q = dst->_ListSz, i, j, iPrimary = q;
    char *reached;
    int bGrown = 1;

    *err = 0;
    if (dst->_ElementTyp != ElementTyp_DesktopDisplayDef || q == 0 || el == NULL)
        return ErrList;
    for (i = 0; i < q; i++) {
        *err = (int)i;
        if (el[i]._Width <= 0 || el[i]._Height <= 0)
            return ErrSize;
        if (el[i]._bPrimary > 0) {
            if (iPrimary < q)
                return ErrPrimary;
            iPrimary = i;
        }
    }
    if (iPrimary == q) {
        *err = 0;
        return ErrPrimary;
    }
    for (i = 0; i < q; i++)
        for (j = i + 1; j < q; j++)
            if (Overlap(&el[i], &el[j])) {
                *err = (int)j;
                return ErrOverlap;
            }

    /* grow the area joined to the primary until nothing more joins it */
    reached = calloc(q, 1);
    if (reached == NULL)
        return ErrList;
    reached[iPrimary] = 1;
    while (bGrown) {
        bGrown = 0;
        for (i = 0; i < q; i++)
            for (j = 0; j < q; j++)
                if (reached[i] && !reached[j] && Joined(&el[i], &el[j]))
                    reached[j] = bGrown = 1;
    }
    for (i = 0; i < q && reached[i]; i++)
        ;
    free(reached);
    if (i < q) {
        *err = (int)i;
        return ErrGap;
    }

    /* move everything by one offset, so that the primary's top-left corner is (0,0) */
    {
        int32_t dx = el[iPrimary]._PosX, dy = el[iPrimary]._PosY;
        for (i = 0; i < q; i++) {
            el[i]._PosX -= dx;
            el[i]._PosY -= dy;
        }
    }
    *err = 0;
    return 1;
}
