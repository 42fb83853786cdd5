/* Stand-in for the vendor's native drive library: a small table of simulated drives that the
   calls act on; no real drive is touched and no server is asked. State lasts until the next open. */
#include <stdarg.h>
#include <stdio.h>
#include <string.h>
#include <time.h>
#include <sys/resource.h>
#include <sys/stat.h>
#include <sys/utsname.h>

typedef void (*progress_cb)(int percent);
struct device { int num, type; char model[64], serial[32], fw[16]; long long capacity; };
struct drive {
    struct device dev;
    char avail[16], psid[33], market[64], form[16];
    double life, temp;
    int hours, system, usb, se, sanitize, tcg, edrive, active, ffu, erased;
};
struct sys_info { char os[64], version[64], host[64], arch[64]; };
struct disk_info { char model[64], serial[32], fw[16]; int hours; };
struct usb_list { int count, nums[8]; };
struct mapping { char market[64], form[16]; };
struct smart_row { int id, cur, worst, thr; long long raw; };
struct smart_info { int count; struct smart_row rows[30]; };
struct perf_data { double read, write; };

/* ffu: one bit for each update way, in the order of FFU_MTHOOD_TYPE */
static const struct drive init[3] = {
    { { 0, 1, "SIM SATA 512G", "SIM00A1", "1.0", 512110190592LL }, "1.1", "",
      "Sim Drive 500", "2.5\"", 93.5, 38, 1200, 1, 0, 0, 0, 0, 0, 0, 15 },
    { { 1, 2, "SIM NVMe SED 1T", "SIM00B2", "2.0", 1024209543168LL }, "2.0",
      "PSID0123456789ABCDEF0123456789AB", "Sim Secure 1000", "M.2 2280", 8, 45, 8800, 0, 0, 1, 1,
      1, 0, 1, 7 },
    { { 2, 3, "SIM USB 32G", "SIM00C3", "1.0", 32017047552LL }, "1.0", "", "Sim Stick 32", "USB",
      100, 30, 10, 0, 1 },
};
static struct drive d[3], *sel;
static int opened, found, debug, perf, seq;
static char dir[512], pending[40];
static struct timespec perf_t;
static long perf_in, perf_out;

#define TRACE() if (debug) fprintf(stderr, "middlelayer: %s\n", __func__)
#define SEL(err) TRACE(); if (!sel) return err

static int put(const char *path, const char *fmt, ...)
{
    va_list ap;
    FILE *f = path ? fopen(path, "w") : NULL;
    if (!f) return -1;
    va_start(ap, fmt);
    vfprintf(f, fmt, ap);
    va_end(ap);
    return fclose(f) ? -1 : 0;
}

/* A firmware file holds the model on its first line and the version on its second. It is taken
   only for the selected drive's model, when that drive supports the update way (FFU_MTHOOD_TYPE). */
static int read_fw(const char *path, int method, char *version)
{
    char model[64];
    FILE *f = sel && sel->ffu >> method & 1 && path ? fopen(path, "r") : NULL;
    int n = f ? fscanf(f, "%63[^\n]\n%15s", model, version) : 0;
    if (f) fclose(f);
    return n == 2 && !strcmp(model, sel->dev.model) ? 0 : -1;
}

static void progress(progress_cb cb, int step)
{
    for (int p = 0; p <= 100; p += step)
        if (cb) cb(p);
}

static int usb_boot(int num, const char *tool, const char *version)
{
    char img[560];
    for (int i = 0; i < found; i++)
        if (d[i].usb && d[i].dev.num == num) {
            snprintf(img, sizeof img, "%s/usb%d.img", dir, num);
            return put(img, "%s\n%s\n", tool, version);
        }
    return -1;
}

int SetDllDirectory(const char *path) { return path != NULL; }

int OpenMiddelLayer(const char *installedPath, const char *serverURL)
{
    struct stat st;
    TRACE();
    if (!installedPath || stat(installedPath, &st) || !S_ISDIR(st.st_mode) || !serverURL || !*serverURL)
        return 0;
    memcpy(d, init, sizeof d);
    snprintf(dir, sizeof dir, "%s", installedPath);
    sel = NULL;
    found = perf = 0;
    pending[0] = 0;
    return opened = 1;
}

void CloseMiddelLayer(void) { TRACE(); opened = found = perf = 0; sel = NULL; }
void ShowDebugLog(unsigned char flag) { debug = flag; TRACE(); }
int CheckWllLog(void) { TRACE(); return debug; }

int GetSystemInformation(struct sys_info *si)
{
    struct utsname u;
    TRACE();
    if (uname(&u)) return -1;
    snprintf(si->os, 64, "%s", u.sysname);
    snprintf(si->version, 64, "%s", u.release);
    snprintf(si->host, 64, "%s", u.nodename);
    snprintf(si->arch, 64, "%s", u.machine);
    return 0;
}

int UpdateSmartXml(void) { TRACE(); return opened ? 0 : -1; }
int UpdateDeviceMapping(void) { TRACE(); return opened ? 0 : -1; }
int DeviceScan(void) { TRACE(); return opened ? (found = 3) : -1; }
struct device *GetDeviceInfo(int index) { TRACE(); return index >= 0 && index < found ? &d[index].dev : NULL; }

int SelectDevicebyDriveNum(int devType, int driveNum)
{
    TRACE();
    sel = NULL;
    for (int i = 0; i < found; i++)
        if (d[i].dev.type == devType && d[i].dev.num == driveNum) sel = &d[i];
    return sel ? 0 : -1;
}

void UnselectDevice(void) { TRACE(); sel = NULL; }

int GetDiskInfo(struct disk_info *info)
{
    SEL(-1);
    snprintf(info->model, 64, "%s", sel->dev.model);
    snprintf(info->serial, 32, "%s", sel->dev.serial);
    snprintf(info->fw, 16, "%s", sel->dev.fw);
    info->hours = sel->hours;
    return 0;
}

double GetLifePercentage(void) { SEL(-1); return sel->life; }
unsigned GetHealthStatus(void) { SEL(~0u); return sel->life >= 10 ? 0 : sel->life > 0 ? 1 : 2; }
double GetTemperature(void) { SEL(-1); return sel->temp; }
int IsSystemDrive(void) { SEL(-1); return sel->system; }

int GetUSBDrives(struct usb_list *list)
{
    TRACE();
    list->count = 0;
    for (int i = 0; i < found; i++)
        if (d[i].usb) list->nums[list->count++] = d[i].dev.num;
    return opened ? 0 : -1;
}

int GetSMARTInfo(struct smart_info *info)
{
    SEL(-1);
    int life = (int)sel->life, temp = (int)sel->temp;
    struct smart_row rows[] = { { 9, 100, 100, 0, sel->hours }, { 194, 100 - temp, 100 - temp, 0, temp },
                                { 231, life, life, 10, life } };
    info->count = 3;
    memcpy(info->rows, rows, sizeof rows);
    return 0;
}

int SmartSelfTest(int flag, progress_cb cb)
{
    SEL(-1);
    if (flag != 1 && flag != 2) return -2;
    progress(cb, flag == 1 ? 25 : 10);
    return 0;
}

int FirmwareUpdateCheck(char *newVersion, char *releaseNotes)
{
    SEL(-1);
    snprintf(newVersion, 10, "%s", sel->avail);
    snprintf(releaseNotes, 240, "%s firmware %s (installed %s)", sel->dev.model, sel->avail, sel->dev.fw);
    return strcmp(sel->dev.fw, sel->avail) != 0;
}

int DownloadFirmware(const char *destPath, progress_cb cb)
{
    SEL(-1);
    progress(cb, 20);
    return put(destPath, "%s\n%s\n", sel->dev.model, sel->avail);
}

int UpdateFirmwareInWindows(const char *fwPath, progress_cb cb)
{
    char v[16];
    TRACE();
    if (read_fw(fwPath, 0, v)) return -1;
    progress(cb, 20);
    snprintf(sel->dev.fw, 16, "%s", v);
    return 0;
}

int CreateISOImage(const char *isoFile, const char *fwPath)
{
    char v[16];
    TRACE();
    if (read_fw(fwPath, 1, v)) return -1;
    return put(isoFile, "ISO\n%s\n%s\n", sel->dev.model, v);
}

int CreateUSBBootFFU(int iDriveNumber, const char *fwPath)
{
    char v[16];
    TRACE();
    if (read_fw(fwPath, 2, v)) return -1;
    return usb_boot(iDriveNumber, sel->dev.model, v);
}

int UpdateFirmwareMediaLess(const char *fwPath, char *uuid)
{
    char v[16];
    TRACE();
    if (read_fw(fwPath, 3, v)) return -1;
    snprintf(pending, sizeof pending, "%08lx-%04x-4000-8000-%012d", (long)time(NULL), ++seq & 0xffff, sel->dev.num);
    strcpy(uuid, pending);
    return 0;
}

int RemoveMediaLess(const char *UUID)
{
    TRACE();
    if (!*pending || !UUID || strcmp(UUID, pending)) return -1;
    pending[0] = 0;
    return 0;
}

int IsFFUSupport(int method) { SEL(0); return sel->ffu >> method & 1; }

int GenerateReport(const char *reportFile)
{
    struct utsname u;
    SEL(-1);
    uname(&u);
    return put(reportFile, "Model: %s\nSerial: %s\nFirmware: %s\nCapacity: %lld\nLife: %.1f%%\nSystem: %s %s\n",
               sel->dev.model, sel->dev.serial, sel->dev.fw, sel->dev.capacity, sel->life, u.sysname, u.release);
}

int GenerateMSINFOReport(const char *reportFile)
{
    struct utsname u;
    SEL(-1);
    uname(&u);
    return put(reportFile, "OS: %s %s\nComputer: %s\nArchitecture: %s\nDrive: %s %s\n",
               u.sysname, u.release, u.nodename, u.machine, sel->dev.model, sel->dev.fw);
}

int IsSupportSecureErase(void) { SEL(0); return sel->se; }
int GetSecurityEraseStatus(void) { SEL(0); return !sel->se ? 0 : sel->erased ? 2 : 1; }

int SecureErase(int flag, const char *sePassword, int isUserPassword)
{
    SEL(-1);
    if (!sel->se || !sePassword || !*sePassword) return -1;
    sel->erased = 1;
    return 0;
}

int IsSupportSanitize(void) { SEL(0); return sel->sanitize; }

int Sanitize(void)
{
    SEL(-1);
    if (!sel->sanitize) return -1;
    sel->erased = 1;
    return 0;
}

int PSIDRevert(const char *psidLabel)
{
    SEL(-1);
    if (!sel->tcg || !psidLabel || strcmp(psidLabel, sel->psid)) return -1;
    sel->active = 0;
    sel->erased = 1;
    return 0;
}

int CreateUSBBootSanitize(int iDriveNumber) { TRACE(); return usb_boot(iDriveNumber, "SANITIZE", ""); }
int CreateUSBBootSE(int iDriveNumber) { TRACE(); return usb_boot(iDriveNumber, "SECURE ERASE", ""); }
int CreateUSBBootPSID(int iDriveNumber) { TRACE(); return usb_boot(iDriveNumber, "PSID REVERT", ""); }

int GetDeviceMappingInfo(const char *model, struct mapping *info)
{
    TRACE();
    for (int i = 0; i < 3; i++)
        if (model && !strcmp(model, init[i].dev.model)) {
            snprintf(info->market, 64, "%s", init[i].market);
            snprintf(info->form, 16, "%s", init[i].form);
            return 0;
        }
    return -1;
}

int GetNewFeature(char *info)
{
    SEL(-1);
    sprintf(info, "Firmware %s for %s", sel->avail, sel->dev.model);
    return 0;
}

int IsSupportTCG(void) { SEL(-1); return sel->tcg; }
int IsSupporteDrive(void) { SEL(-1); return sel->edrive; }
int IsActivatedSecurityDrive(void) { SEL(-1); return sel->active; }

static void perf_sample(struct timespec *t, long *in, long *out)
{
    struct rusage r;
    getrusage(RUSAGE_SELF, &r);
    clock_gettime(CLOCK_MONOTONIC, t);
    *in = r.ru_inblock;
    *out = r.ru_oublock;
}

int OpenPerfMonitor(void)
{
    TRACE();
    if (!opened) return -1;
    perf_sample(&perf_t, &perf_in, &perf_out);
    perf = 1;
    return 0;
}
void ClosePerfMonitor(void) { TRACE(); perf = 0; }

/* Rates in MB/s of this process's block reads and writes since the previous sample. */
int GetPerfMonitorData(struct perf_data *data)
{
    struct timespec t;
    long in, out;
    TRACE();
    if (!perf) return -1;
    perf_sample(&t, &in, &out);
    double secs = (t.tv_sec - perf_t.tv_sec) + (t.tv_nsec - perf_t.tv_nsec) / 1e9;
    data->read = secs > 0 ? (in - perf_in) * 512 / 1e6 / secs : 0;
    data->write = secs > 0 ? (out - perf_out) * 512 / 1e6 / secs : 0;
    perf_t = t;
    perf_in = in;
    perf_out = out;
    return 0;
}
