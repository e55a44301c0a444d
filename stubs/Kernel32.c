/* Stand-in for Windows' Kernel32.dll under Mono: the one call mcePhone imports, SetEnvironmentVariable. */
#include <stdlib.h>

int SetEnvironmentVariable(const char *name, const char *value)
{
	return (value ? setenv(name, value, 1) : unsetenv(name)) == 0;
}
