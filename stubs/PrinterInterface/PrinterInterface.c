/*
 * Stand-in for the native PrinterInterface.dll and the print head behind it. It keeps the print
 * engine's state in this process and works it out from the calls made before:
 *   PiOpenPrinter / PiStartPrintEngine  -> engine running, IDLE
 *   STARTJOB                            -> job open, READY
 *   STARTFDOC, BIGIMAGE, ENDDOC         -> one document queued with the image's data
 *   ENDJOB                              -> job closed; READY until the product arrives
 *                                          (PRODUCT_DETECT_MS later), then PRINTING at
 *                                          PRINT_SPEED_PX_PER_S until every document is printed,
 *                                          then IDLE
 *   PiAbort                             -> queue cleared, IDLE
 *   PiSetHeadPower                      -> head power on or off
 * Return codes follow eRET in Nordetia.Meteor; the structs mirror TAppStatus, TAppHeadStatus and
 * TContinuousPrintStatus there. Built with gcc by stubs/Monitor/Monitor.csproj.
 */
#include <stdint.h>
#include <string.h>

#ifdef _WIN32
#include <windows.h>
#define PI_API __declspec(dllexport)
#define PI_CALL __stdcall
static int64_t now_ms(void) { return (int64_t)GetTickCount64(); }
#else
#include <time.h>
#define PI_API __attribute__((visibility("default")))
#define PI_CALL
static int64_t now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (int64_t)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}
#endif

/* eRET */
#define PI_OK 0
#define PI_ERR_PARAM 1
#define PI_ERR_STATUS_INVALID 2

/* ePRINTERSTATE */
#define DISCONNECTED 0
#define IDLE 1
#define READY 2
#define PRINTING 3

/* CtrlCmdIds */
#define PCMD_STARTJOB 0x7A5535A1
#define PCMD_STARTFDOC 0x7A5535A2
#define PCMD_ENDDOC 0x7A5535A6
#define PCMD_ENDJOB 0x7A5535A7
#define PCMD_BIGIMAGE 0x7A5535B4

/* Parameter ids sent by PrinterParam */
#define PARAM_BPP 38
#define PARAM_EXTERNAL_ENCODER 27
#define PARAM_DEFAULTS 0x01000000
#define PARAM_XOFFSET 0x00010121

#define STUB_VERSION 100
#define STUB_BUILD 1
#define MAX_DOCS 64
#define PRODUCT_DETECT_MS 1000
#define PRINT_SPEED_PX_PER_S 100

typedef struct { int DocsSent; } TPreloadPathInfo;
typedef struct { int DocsSent; } TFifoPathInfo;

typedef struct {
    int StructVersion, PeVersion, HeadType, Control, NumPlanes, Yinterlace_deprecated;
    int PccsRequired, PccsAttached, PrinterState, PrintSpeed;
    int DocIds[MAX_DOCS];
    int DocCount, PdCount, PrintCount, Xdpi_deprecated, Ydpi_deprecated;
    TPreloadPathInfo PreloadPath;
    TFifoPathInfo FifoPath;
    int HeadPowerState, bmMeteorStatus, PeBuildNumber, SupportedBppBitmask, BitsPerPixel;
    int PrintInterval, HeadPrintLineLengthDWORDS;
    uint32_t PCCsPresent[8];
    int DocsQueuedLane1, DocsQueuedLane2, MixedModePreloadDocsQueuedLane1, MixedModePreloadDocsQueuedLane2;
    int bmDatapathsAvailable, DuplicatePccNumDetected, TracerCount, JobCount, JobCountLane2;
    int InitCount, PdCount2, PrintCount2;
} TAppStatus;

typedef struct {
    int StructVersion, PccNumber, HeadNumber, bmStatusBits, PreloadDataUsed, FifoDataUsed;
    int Temperature1, Temperature2, HeadVoltage, Yposition_deprecated, SabreStep_deprecated;
    int Xseparation_deprecated, bmStatusBits2, Temperature3, Temperature4, SerialNumber;
    int VoltageState, UartState_deprecated, WaveformStatus_deprecated, bmStatusBits3, HeaterPwm;
    int AbsHeadVoltage, WaveformState, WaveformStateB, HeadState, StatusReadTime;
    int DdramDwordsA, DdramDwordsB, HeadDwordsA, HeadDwordsB;
    int Temperature5, Temperature6, Temperature7, Temperature8;
    int Voltages[32];
    int DelaySettingStateU1, DelaySettingStateU2;
    int BrokenHdcStatPcktCnt, BrokenPrintDataPcktCnt, ImagesQueuedA, DocsPrintedA, ImagesStartedA, ImagesPrintedA;
    int MiscData[32];
} TAppHeadStatus;

typedef struct {
    int MinBufferedDWORDs, MinBufferedPercent, StateFlags, HeadWidthDwords;
} TContinuousPrintStatus;

typedef struct {
    int id;
    int width_px;   /* print length */
    int dwords;     /* image data */
    int images;
} Doc;

static struct {
    int opened, started;
    int bpp, external_encoder, xoffset;
    int head_power;
    int job_open, job_id, job_width;
    int doc_open;
    Doc open_doc;
    Doc docs[MAX_DOCS];
    int doc_count;       /* queued, not yet printed */
    int64_t print_from;  /* when printing of the closed job starts, 0 while none */
    int printed_docs, printed_images, jobs, inits;
    int last_error;
} pe;

static volatile char lock_flag;
static void lock(void) { while (__atomic_test_and_set(&lock_flag, __ATOMIC_ACQUIRE)) { } }
static void unlock(void) { __atomic_clear(&lock_flag, __ATOMIC_RELEASE); }

static void reset_params(void)
{
    pe.bpp = 1;
    pe.external_encoder = 1;
    pe.xoffset = 0;
}

static void clear_queue(void)
{
    pe.job_open = 0;
    pe.doc_open = 0;
    pe.doc_count = 0;
    pe.print_from = 0;
}

/* Prints what time allows since the product arrived. Returns the pixels of the document now at
 * the head that are printed already. */
static int advance(void)
{
    if (pe.print_from == 0 || now_ms() < pe.print_from)
        return 0;
    int64_t px = (now_ms() - pe.print_from) * PRINT_SPEED_PX_PER_S / 1000;
    while (pe.doc_count > 0 && px >= pe.docs[0].width_px) {
        px -= pe.docs[0].width_px;
        pe.print_from += (int64_t)pe.docs[0].width_px * 1000 / PRINT_SPEED_PX_PER_S;
        pe.printed_docs++;
        pe.printed_images += pe.docs[0].images;
        memmove(&pe.docs[0], &pe.docs[1], sizeof(Doc) * (size_t)(pe.doc_count - 1));
        pe.doc_count--;
    }
    if (pe.doc_count == 0)
        pe.print_from = 0;
    return (int)px;
}

static int printer_state(void)
{
    if (!pe.started)
        return DISCONNECTED;
    if (pe.print_from != 0)
        return now_ms() < pe.print_from ? READY : PRINTING;
    return pe.job_open ? READY : IDLE;
}

static int queued_dwords(int printed_px)
{
    int dwords = 0;
    for (int i = 0; i < pe.doc_count; i++)
        dwords += pe.docs[i].dwords;
    if (pe.doc_count > 0 && pe.docs[0].width_px > 0)
        dwords -= (int)((int64_t)pe.docs[0].dwords * printed_px / pe.docs[0].width_px);
    return dwords;
}

static int not_running(void)
{
    return !pe.opened || !pe.started;
}

PI_API int PI_CALL PiOpenPrinter(void)
{
    lock();
    pe.opened = 1;
    unlock();
    return PI_OK;
}

PI_API int PI_CALL PiClosePrinter(void)
{
    lock();
    pe.opened = 0;
    unlock();
    return PI_OK;
}

PI_API int PI_CALL PiStartPrintEngine(const char *configFile)
{
    (void)configFile;
    lock();
    if (!pe.started) {
        pe.started = 1;
        pe.head_power = 0;
        pe.inits++;
        reset_params();
        clear_queue();
    }
    unlock();
    return PI_OK;
}

PI_API int PI_CALL PiStopPrintEngine(int force)
{
    int ret = PI_OK;
    lock();
    advance();
    if (!pe.started)
        ret = PI_ERR_STATUS_INVALID;
    else if (!force && (pe.job_open || pe.doc_count > 0))
        ret = PI_ERR_PARAM;
    else {
        pe.started = 0;
        pe.head_power = 0;
        clear_queue();
    }
    unlock();
    return ret;
}

static int send_command(const int32_t *cmd)
{
    if (not_running())
        return PI_ERR_STATUS_INVALID;
    advance();
    int32_t count = cmd[1];
    switch ((uint32_t)cmd[0]) {
    case PCMD_STARTJOB:
        if (count != 4 || pe.job_open || pe.print_from != 0)
            return PI_ERR_PARAM;
        pe.job_open = 1;
        pe.job_id = cmd[2];
        pe.job_width = cmd[5];
        pe.jobs++;
        return PI_OK;
    case PCMD_STARTFDOC:
        if (count != 1 || !pe.job_open || pe.doc_open || pe.doc_count >= MAX_DOCS)
            return PI_ERR_PARAM;
        memset(&pe.open_doc, 0, sizeof(pe.open_doc));
        pe.open_doc.id = cmd[2];
        pe.doc_open = 1;
        return PI_OK;
    case PCMD_BIGIMAGE: {
        /* plane, xleft, ytop, width, height, bpp, then the packed lines */
        if (!pe.doc_open || count < 6)
            return PI_ERR_PARAM;
        int32_t width = cmd[5], height = cmd[6], bpp = cmd[7];
        if (width <= 0 || height <= 0 || bpp != pe.bpp)
            return PI_ERR_PARAM;
        int32_t dwords = height * ((width * bpp + 31) / 32);
        if (count != 6 + dwords)
            return PI_ERR_PARAM;
        int32_t end = cmd[3] + width;
        if (end > pe.open_doc.width_px)
            pe.open_doc.width_px = end;
        pe.open_doc.dwords += dwords;
        pe.open_doc.images++;
        return PI_OK;
    }
    case PCMD_ENDDOC:
        if (count != 0 || !pe.doc_open)
            return PI_ERR_PARAM;
        pe.doc_open = 0;
        if (pe.open_doc.images > 0)
            pe.docs[pe.doc_count++] = pe.open_doc;
        return PI_OK;
    case PCMD_ENDJOB:
        if (count != 0)
            return PI_ERR_PARAM;
        if (pe.job_open) {
            pe.job_open = 0;
            pe.doc_open = 0;
            if (pe.doc_count > 0)
                pe.print_from = now_ms() + PRODUCT_DETECT_MS;
        }
        return PI_OK;
    default:
        return PI_ERR_PARAM;
    }
}

PI_API int PI_CALL PiSendCommand(const int32_t *cmd)
{
    lock();
    int ret = send_command(cmd);
    unlock();
    return ret;
}

PI_API int PI_CALL PiSetParam(int32_t id, int32_t value)
{
    int ret = PI_OK;
    lock();
    if (not_running())
        ret = PI_ERR_STATUS_INVALID;
    else if (id == PARAM_BPP && (value == 1 || value == 2 || value == 4))
        pe.bpp = value;
    else if (id == PARAM_EXTERNAL_ENCODER)
        pe.external_encoder = value;
    else if (id == PARAM_XOFFSET)
        pe.xoffset = value;
    else if (id == PARAM_DEFAULTS)
        reset_params();
    else
        ret = PI_ERR_PARAM;
    unlock();
    return ret;
}

PI_API int PI_CALL PiSetHeadPower(int32_t state)
{
    lock();
    int ret = not_running() ? PI_ERR_STATUS_INVALID : PI_OK;
    if (ret == PI_OK)
        pe.head_power = state != 0;
    unlock();
    return ret;
}

PI_API int PI_CALL PiSetHome(void)
{
    return not_running() ? PI_ERR_STATUS_INVALID : PI_OK;
}

PI_API int PI_CALL PiUpdateXoffsets(void)
{
    return not_running() ? PI_ERR_STATUS_INVALID : PI_OK;
}

PI_API int PI_CALL PiAbort(void)
{
    lock();
    int ret = not_running() ? PI_ERR_STATUS_INVALID : PI_OK;
    if (ret == PI_OK)
        clear_queue();
    unlock();
    return ret;
}

PI_API int PI_CALL PiGetLastStatusError(void)
{
    return pe.last_error;
}

PI_API uint32_t PI_CALL PiGetVersion(void)
{
    return STUB_VERSION;
}

PI_API uint32_t PI_CALL PiGetBuildNumber(void)
{
    return STUB_BUILD;
}

/* Status records are per calling thread, so a caller copies its own while others poll. */
static __thread TAppStatus app_status;
static __thread TAppHeadStatus head_status;
static __thread TContinuousPrintStatus continuous_status;

PI_API TAppStatus *PI_CALL PiGetPrnStatus(void)
{
    lock();
    TAppStatus *s = 0;
    if (not_running()) {
        pe.last_error = PI_ERR_STATUS_INVALID;
    } else {
        advance();
        s = &app_status;
        memset(s, 0, sizeof(*s));
        s->StructVersion = 8;
        s->PeVersion = STUB_VERSION;
        s->PeBuildNumber = STUB_BUILD;
        s->NumPlanes = 1;
        s->PccsRequired = s->PccsAttached = 1;
        s->PCCsPresent[0] = 1u << 1;
        s->PrinterState = printer_state();
        s->HeadPowerState = pe.head_power;
        s->SupportedBppBitmask = (1 << 1) | (1 << 2) | (1 << 4);
        s->BitsPerPixel = pe.bpp;
        s->DocCount = pe.doc_count;
        for (int i = 0; i < pe.doc_count; i++)
            s->DocIds[i] = pe.docs[i].id;
        s->DocsQueuedLane1 = pe.doc_count;
        s->PrintCount = pe.printed_docs;
        s->JobCount = pe.jobs;
        s->InitCount = pe.inits;
        s->HeadPrintLineLengthDWORDS = (pe.job_width * pe.bpp + 31) / 32;
    }
    unlock();
    return s;
}

PI_API TAppHeadStatus *PI_CALL PiGetHeadStatus(int32_t pccnum, int32_t headnum)
{
    lock();
    TAppHeadStatus *s = 0;
    if (not_running()) {
        pe.last_error = PI_ERR_STATUS_INVALID;
    } else if (pccnum != 1 || headnum != 1) {
        pe.last_error = PI_ERR_PARAM;
    } else {
        int printed_px = advance();
        s = &head_status;
        memset(s, 0, sizeof(*s));
        s->StructVersion = 10;
        s->PccNumber = pccnum;
        s->HeadNumber = headnum;
        s->DdramDwordsA = queued_dwords(printed_px);
        s->ImagesQueuedA = pe.doc_count;
        s->DocsPrintedA = pe.printed_docs;
        s->ImagesPrintedA = pe.printed_images;
    }
    unlock();
    return s;
}

PI_API TContinuousPrintStatus *PI_CALL PiGetContinuousPrintStatus(void)
{
    lock();
    TContinuousPrintStatus *s = 0;
    if (not_running()) {
        pe.last_error = PI_ERR_STATUS_INVALID;
    } else {
        int printed_px = advance();
        s = &continuous_status;
        s->MinBufferedDWORDs = queued_dwords(printed_px);
        s->MinBufferedPercent = 0;
        s->StateFlags = printer_state() == PRINTING;
        s->HeadWidthDwords = (pe.job_width * pe.bpp + 31) / 32;
    }
    unlock();
    return s;
}
