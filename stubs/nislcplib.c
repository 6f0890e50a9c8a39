/* Stand-in for the native licence compliance logging library nislcplib.dll: prints what it is given. */
#include <stdio.h>

void TAPLogData(const char *key, const char *value, const char *keyUid)
{
	printf("TAPLogData %s %s %s\n", key, keyUid, value);
	fflush(stdout);
}
