/* Stand-in for the native macOS TrackpadGestures bundle: there is no trackpad here. Pinch
 * deltas and scroll kinds are fed in through the TrackpadGestures_Feed* exports, which only
 * the host and the tests call; the five other exports are the ones TrackpadPinchInterop imports. */

static float pinch_sum;
static int pinching;
static int last_scroll_precise;

void TrackpadGestures_Init(void) { pinch_sum = 0; pinching = 0; last_scroll_precise = 0; }

float TrackpadGestures_ConsumePinchDelta(void)
{
    float d = pinch_sum;
    pinch_sum = 0;
    return d;
}

int TrackpadGestures_IsPinching(void) { return pinching; }

int TrackpadGestures_WasLastScrollPrecise(void) { return last_scroll_precise; }

void TrackpadGestures_Cleanup(void) { TrackpadGestures_Init(); }

/* A magnify event: its delta adds up until consumed; active = 0 ends the pinch. */
void TrackpadGestures_FeedPinch(float delta, int active)
{
    pinch_sum += delta;
    pinching = active;
}

/* A scroll event: precise = 1 for a trackpad swipe, 0 for a wheel click. */
void TrackpadGestures_FeedScroll(int precise) { last_scroll_precise = precise; }
