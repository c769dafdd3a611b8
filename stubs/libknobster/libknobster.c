/*
 * Stand-in for libknobster, the Knobster's native USB library, for trying the bridge
 * without a knob. It presents one Knobster whose events are read from a text file,
 * one a line, as the numbers of KnobsterDeviceControl's KnobsterEvent enum; a channel
 * line "2 N" makes libknobster_get_channel return N from then on. When the file is
 * done, libknobster_poll returns 5 (NO_EVENT). The file is named by the environment
 * variable KNOBSTER_EVENTS, else knobster_events.txt in the working folder.
 *
 * Windows (MinGW): gcc -shared -o libknobster.dll libknobster.c
 * Linux:           gcc -shared -fPIC -o libknobster.so libknobster.c
 */
#include <stdio.h>
#include <stdlib.h>

#ifdef _WIN32
#define KNOBSTER_API __declspec(dllexport)
#else
#define KNOBSTER_API
#endif

#define KNOBSTER_EVENT_CHANNEL 2
#define KNOBSTER_EVENT_NO_EVENT 5

struct knobster
{
    FILE *events;
    signed char channel;
};

static struct knobster the_knobster = { NULL, -1 };

KNOBSTER_API int libknobster_scan(void **knobster_list, int len)
{
    if (len < 1)
        return 0;
    knobster_list[0] = &the_knobster;
    return 1;
}

KNOBSTER_API int libknobster_connect(void *knobster)
{
    struct knobster *k = knobster;
    const char *name = getenv("KNOBSTER_EVENTS");

    k->events = fopen(name != NULL ? name : "knobster_events.txt", "r");
    return 0;
}

KNOBSTER_API int libknobster_poll(void *knobster)
{
    struct knobster *k = knobster;
    int ev, channel;

    if (k->events == NULL || fscanf(k->events, "%d", &ev) != 1)
        return KNOBSTER_EVENT_NO_EVENT;
    if (ev == KNOBSTER_EVENT_CHANNEL && fscanf(k->events, "%d", &channel) == 1)
        k->channel = (signed char)channel;
    return ev;
}

KNOBSTER_API signed char libknobster_get_channel(void *knobster)
{
    return ((struct knobster *)knobster)->channel;
}

KNOBSTER_API void libknobster_close(void *knobster)
{
    struct knobster *k = knobster;

    if (k->events != NULL)
        fclose(k->events);
    k->events = NULL;
}
