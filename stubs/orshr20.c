/* Stand-in for the platform's native library orshr20.dll: only TSGetPartnerID, which the trade bar calls.
   The partner id comes from the environment variable ORSHR20_PARTNER_ID; 0 when it is unset. */
#include <stdlib.h>

int TSGetPartnerID(void)
{
    const char *partnerId = getenv("ORSHR20_PARTNER_ID");
    return partnerId ? atoi(partnerId) : 0;
}
