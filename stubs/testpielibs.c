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
#define HOSES 4
#define TANK_VOLUME 5.0      /* units a simulated fill-up takes */
#define STEP_VOLUME 0.1      /* units an authorized pump dispenses every 100 ms */

#define MOP_DOLLAR 0         /* a dollar preset; any other MOP fills the tank */
#define TIER_CASH 1          /* any other tier is credit */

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

typedef struct {
    int pumpNum;
    int hoseNum;
    double CreditPPG;
    double CashPPG;
} price_struct;

typedef struct {
    int pumpNum;
    int hoseNum;
    int IsHoseLock;
    int MHLFlag;
    int MOP;
    int tier;
    double DolPreset;
    double VolPreset;
} auth_struct;

typedef struct {
    int pumpNum;
    int hose;
    int MOP;
    int salePPU;
    int salePreset;
    double saleDollar;
    double saleVolume;
    int totalsType;
} sale_struct;

typedef struct {
    int pumpNumber;
    int pump_exists;
    int sale_complete;
    int flowing;
    int drive_away;
    int stopped;
    int off_hook;
    int logged_on;
    int auth_sent;
    int armed;
    int customer_made_selection;
    int hose_handle;
} pump_status_struct;

typedef struct {
    int pumpNumber;
    int hoseNumber;
    unsigned long long VolTotals;
    unsigned long long CashTotals;
    unsigned long long CreditTotals;
    int totalsType;
    unsigned int CashPPG;
    unsigned int CreditPPG;
    unsigned char Blend;
} pump_totals_struct;

typedef struct {
    double CreditPPG, CashPPG;    /* raw, as sent: 2222 is 2.222 a unit at PPUDP 3 */
    unsigned long long VolTotals, CashTotals, CreditTotals;   /* raw at VolumeDP and DollarDP */
} hose_t;

/* The pump state, kept under its DeviceNumber (1..16); index 0 is unused. */
typedef struct {
    pump_config_struct cfg;   /* DeviceNumber 0: the pump is not configured */
    hose_t hoses[HOSES + 1];  /* hoses 1..4 */
    int auth_sent;            /* from the auth until payout, also while the sale is complete */
    int sale_complete;
    int stopped;
    int mop;                  /* the auth's MOP; the sale's MOP field holds its tier */
    sale_struct sale;
} pump_t;

static pump_t pumps[LOCAL_PUMP_QUANTITY + 1];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int running;

/* The pump under number n when it is configured, else NULL. Call it with the lock held. */
static pump_t *configured_pump(int n)
{
    if (n < 1 || n > LOCAL_PUMP_QUANTITY || pumps[n].cfg.DeviceNumber == 0) return NULL;
    return &pumps[n];
}

/* 10 to the power of a decimal places setting. */
static double scale(int dp)
{
    double s = 1;
    while (dp-- > 0) s *= 10;
    return s;
}

/* One step of flow; a dollar preset or the full tank ends the sale, the last step cut to fit. */
static void dispense(pump_t *p)
{
    sale_struct *s = &p->sale;
    double ppu_scale = scale(p->cfg.PPUDP);
    double preset = s->salePreset / scale(p->cfg.DollarDP);
    double volume = s->saleVolume + STEP_VOLUME;

    if (p->mop == MOP_DOLLAR && volume * s->salePPU / ppu_scale >= preset) {
        volume = preset * ppu_scale / s->salePPU;
        p->sale_complete = 1;
    } else if (p->mop != MOP_DOLLAR && volume >= TANK_VOLUME - 1e-9) {
        volume = TANK_VOLUME;
        p->sale_complete = 1;
    }
    s->saleVolume = volume;
    s->saleDollar = p->sale_complete && p->mop == MOP_DOLLAR ? preset : volume * s->salePPU / ppu_scale;
}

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
        for (i = 1; i <= LOCAL_PUMP_QUANTITY; i++) {
            pump_t *p = configured_pump(i);
            if (p && p->auth_sent && !p->sale_complete && !p->stopped) dispense(p);
        }
        pthread_mutex_unlock(&lock);
    }
}

void SendPrices(price_struct price)
{
    pump_t *p;

    pthread_mutex_lock(&lock);
    p = configured_pump(price.pumpNum);
    if (p && price.hoseNum >= 1 && price.hoseNum <= HOSES) {
        p->hoses[price.hoseNum].CreditPPG = price.CreditPPG;
        p->hoses[price.hoseNum].CashPPG = price.CashPPG;
    }
    pthread_mutex_unlock(&lock);
}

/* Hose 0 lets the customer take hose 1. Ignored while the pump holds an auth or an unpaid sale,
 * or when the hose has no price for the tier. */
void SendAuth(auth_struct auth)
{
    pump_t *p;
    int hose = auth.hoseNum == 0 ? 1 : auth.hoseNum;
    double price;

    pthread_mutex_lock(&lock);
    p = configured_pump(auth.pumpNum);
    if (p && !p->auth_sent && hose >= 1 && hose <= HOSES) {
        price = auth.tier == TIER_CASH ? p->hoses[hose].CashPPG : p->hoses[hose].CreditPPG;
        if (price > 0) {
            memset(&p->sale, 0, sizeof p->sale);
            p->sale.pumpNum = auth.pumpNum;
            p->sale.hose = hose;
            p->sale.MOP = auth.tier;
            p->sale.salePPU = (int)price;
            p->sale.salePreset = (int)auth.DolPreset;
            p->mop = auth.MOP;
            p->auth_sent = 1;
        }
    }
    pthread_mutex_unlock(&lock);
}

/* Moves a complete sale into its hose's totals and leaves the pump idle. */
void PayoutSale(int p_num)
{
    pump_t *p;
    hose_t *h;
    unsigned long long money;

    pthread_mutex_lock(&lock);
    p = configured_pump(p_num);
    if (p && p->sale_complete) {
        h = &p->hoses[p->sale.hose];
        h->VolTotals += (unsigned long long)(p->sale.saleVolume * scale(p->cfg.VolumeDP) + 0.5);
        money = (unsigned long long)(p->sale.saleDollar * scale(p->cfg.DollarDP) + 0.5);
        if (p->sale.MOP == TIER_CASH) h->CashTotals += money;
        else h->CreditTotals += money;
        memset(&p->sale, 0, sizeof p->sale);
        p->auth_sent = 0;
        p->sale_complete = 0;
    }
    pthread_mutex_unlock(&lock);
}

void GetSaleInfo(sale_struct *sale)
{
    pump_t *p;
    int n = sale->pumpNum;

    pthread_mutex_lock(&lock);
    p = configured_pump(n);
    if (p) {
        *sale = p->sale;
        sale->pumpNum = n;
    }
    pthread_mutex_unlock(&lock);
}

void GetPumpStaus(pump_status_struct *status)
{
    pump_t *p;
    int n = status->pumpNumber;

    pthread_mutex_lock(&lock);
    p = configured_pump(n);
    memset(status, 0, sizeof *status);
    status->pumpNumber = n;
    if (p) {
        status->pump_exists = 1;
        status->logged_on = 1;
        status->auth_sent = p->auth_sent;
        status->armed = p->auth_sent;
        status->sale_complete = p->sale_complete;
        status->off_hook = p->auth_sent && !p->sale_complete;
        status->flowing = status->off_hook && !p->stopped;
        status->stopped = p->stopped;
    }
    pthread_mutex_unlock(&lock);
}

void GetPumpTotals(pump_totals_struct *totals)
{
    pump_t *p;
    hose_t *h;

    pthread_mutex_lock(&lock);
    p = configured_pump(totals->pumpNumber);
    if (p && totals->hoseNumber >= 1 && totals->hoseNumber <= HOSES) {
        h = &p->hoses[totals->hoseNumber];
        totals->VolTotals = h->VolTotals;
        totals->CashTotals = h->CashTotals;
        totals->CreditTotals = h->CreditTotals;
        totals->CashPPG = (unsigned int)h->CashPPG;
        totals->CreditPPG = (unsigned int)h->CreditPPG;
        totals->totalsType = '3';   /* cash/credit totals */
    } else {
        totals->totalsType = '0';   /* totals not available */
    }
    pthread_mutex_unlock(&lock);
}

/* A stopped pump's flow halts until it is resumed. */
static void set_stopped(int pNum, int stopped)
{
    pump_t *p;

    pthread_mutex_lock(&lock);
    p = configured_pump(pNum);
    if (p) p->stopped = stopped;
    pthread_mutex_unlock(&lock);
}

void StopPump(int pNum)
{
    set_stopped(pNum, 1);
}

void ResumePump(int pNum)
{
    set_stopped(pNum, 0);
}

void ShutdownDLL(void)
{
    pthread_mutex_lock(&lock);
    running = 0;
    pthread_mutex_unlock(&lock);
    printf("testpielibs stand-in: pump controller shut down\n");
    fflush(stdout);
}
