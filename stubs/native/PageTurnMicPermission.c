/* Stand-in for the native macOS PageTurnMicPermission bundle: there is no permission prompt
 * here. The status is not determined (0) until a request, which is granted (3). */
#include <stdio.h>

static int status;

int PTMic_AuthStatus(void) { return status; }
void PTMic_RequestAccess(void) { status = 3; }
void PTMic_OpenSettings(void) { fprintf(stderr, "[stand-in] would open the microphone privacy settings\n"); }
