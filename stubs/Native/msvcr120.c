/* Stand-in for msvcr120.dll (the C runtime the PDF viewer imports): _fpreset and _controlfp over
   this machine's floating-point environment, in the runtime's control-word encoding. */
#define _GNU_SOURCE
#include <fenv.h>

#define MCW_EM 0x0008001Fu
#define EM_DENORMAL 0x00080000u
#define MCW_RC 0x00000300u

static const struct { unsigned win; int fe; } traps[] = {
    {0x10, FE_INVALID}, {0x08, FE_DIVBYZERO}, {0x04, FE_OVERFLOW}, {0x02, FE_UNDERFLOW}, {0x01, FE_INEXACT}};
/* _RC_NEAR, _RC_DOWN, _RC_UP, _RC_CHOP in bits 8-9 */
static const int rounding[] = {FE_TONEAREST, FE_DOWNWARD, FE_UPWARD, FE_TOWARDZERO};

static unsigned control_word(void)
{
    unsigned cw = EM_DENORMAL; /* the denormal trap is not controllable here: always masked */
    int enabled = fegetexcept(), round = fegetround(), i;
    for (i = 0; i < 5; i++)
        if (!(enabled & traps[i].fe)) cw |= traps[i].win;
    for (i = 0; i < 4; i++)
        if (rounding[i] == round) cw |= (unsigned)i << 8;
    return cw;
}

void _fpreset(void)
{
    fesetenv(FE_DFL_ENV);
}

/* Precision and infinity control (_MCW_PC, _MCW_IC) are ignored, as on 64-bit Windows. */
unsigned _controlfp(unsigned value, unsigned mask)
{
    unsigned cw = (control_word() & ~mask) | (value & mask);
    int i;
    if (mask & MCW_EM)
        for (i = 0; i < 5; i++)
        {
            if (cw & traps[i].win) fedisableexcept(traps[i].fe);
            else feenableexcept(traps[i].fe);
        }
    if (mask & MCW_RC) fesetround(rounding[(cw & MCW_RC) >> 8]);
    return control_word();
}
