/*
 * Stand-in for the native pump controller library testpielibs. The real library drives the
 * dispensers on a serial line; this one simulates the pumps in memory, so that the diagnostic in
 * src/Program.cs can run without devices. It has only the entry points that Program.cs calls, and
 * its structs mirror the C# structs field for field.
 * Build: gcc -shared -fPIC -pthread -o libtestpielibs.so testpielibs.c
 */
#include <pthread.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

#define LOCAL_PUMP_QUANTITY 16

typedef struct {
    int index;
    int brand;
    int ethernet_addr[4];
    int comNumber;
    int connectionType;
} DISPENSER_CFG_t;

typedef struct {
    unsigned char DeviceNumber;
    unsigned char VolumeDP;
    unsigned char DollarDP;
    unsigned char PPUDP;
    unsigned char NumOfDisplays;
    unsigned char ModelType;
    unsigned char IsGallons;
    unsigned char Gilbarco_SFC;
    unsigned char Gilbarco_HoseTest;
    unsigned char Wayne_BCD;
    unsigned char Wayne_MOPButtons;
    unsigned char Wayne_SingleHose;
    unsigned char Bennet_B2FO;
    unsigned char Deer_4DigitPreset;
    unsigned char PMC_VolumePreset;
} pump_config_struct;

typedef struct {
    pump_config_struct startup_configs[LOCAL_PUMP_QUANTITY];
} pump_startup_config_struct;

/* The pump state, kept under its DeviceNumber (1..16); index 0 is unused. */
typedef struct {
    pump_config_struct cfg;   /* DeviceNumber 0: the pump is not configured */
} pump_t;

static pump_t pumps[LOCAL_PUMP_QUANTITY + 1];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int running;

void SampleFunction1(void)
{
    printf("testpielibs stand-in: library loaded, pumps simulated in memory\n");
    fflush(stdout);
}

int echoint(int a)
{
    return a;
}

/* Keeps the configs, then runs the controller's loop on the calling thread until ShutdownDLL. */
void StartPumpController(DISPENSER_CFG_t cfg, pump_startup_config_struct startup)
{
    int i, count = 0;

    pthread_mutex_lock(&lock);
    for (i = 0; i < LOCAL_PUMP_QUANTITY; i++) {
        pump_config_struct *c = &startup.startup_configs[i];
        if (c->DeviceNumber >= 1 && c->DeviceNumber <= LOCAL_PUMP_QUANTITY) {
            pumps[c->DeviceNumber].cfg = *c;
            count++;
        }
    }
    running = 1;
    pthread_mutex_unlock(&lock);

    printf("testpielibs stand-in: pump controller started, brand %d, COM %d, %d pumps\n",
           cfg.brand, cfg.comNumber, count);
    fflush(stdout);

    for (;;) {
        usleep(100000);
        pthread_mutex_lock(&lock);
        if (!running) {
            pthread_mutex_unlock(&lock);
            break;
        }
        pthread_mutex_unlock(&lock);
    }
}

void ShutdownDLL(void)
{
    pthread_mutex_lock(&lock);
    running = 0;
    pthread_mutex_unlock(&lock);
    printf("testpielibs stand-in: pump controller shut down\n");
    fflush(stdout);
}
