/*
 * STAND-IN for the native VPN engine (the plug-in library the GUI's bridge loads as "VIAPlugin").
 * The real engine is a Windows library outside this project. This is no rebuild of it: it makes
 * no tunnel and no network traffic. It exports only what VIAPluginBridge imports, keeps the little
 * state an engine has (profile downloaded or not, connected or not, the prompt it waits on, its
 * log file) and answers each call by calling back through the table the GUI handed in, deciding
 * from what it was given: the gateway address, profile, auth type and the user's answers.
 * The network details it reports are read from this machine (host name, first interface).
 * Strings are UTF-16, as the bridge declares them. Build: gcc -shared -fPIC -o libVIAPlugin.so
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <uchar.h>
#include <unistd.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <netinet/in.h>
#include <arpa/inet.h>

typedef char16_t wch;

/* Structures as the bridge lays them out (PluginToGuiBridge.cs). */
typedef struct { const wch *name, *description; } PROPERTY;
typedef struct { const wch *name, *value; int count; const PROPERTY *list; int selected; } PROFILE_PROPERTY;
typedef struct {
    const wch *name, *user, *store, *dateTime; int ikepv; const wch *authType; int fips;
    int count; const PROFILE_PROPERTY *details;
} VPN_PROFILE;
typedef struct {
    const wch *name; int location; const wch *issuer, *expiration, *validity, *serial; int index, selected;
} CERTIFICATE;
typedef struct { const wch *listName, *server; int count; const PROPERTY *profiles; } AUTH_PROFILE_LIST;
typedef struct { const wch *networkId, *connectionType; int speed; const wch *localIp, *remoteIp; } NETWORK_INFO;

typedef struct {
    void (*InitStateResponse)(const wch *state);
    void (*ProfileOperationStatus)(int operation, int status, const wch *message);
    void (*VPNStatus)(int operation, int status, const wch *message);
    void (*NetworkInformation)(const NETWORK_INFO *info, int trust, int tunnel, int security);
    void (*VirtualIP)(const wch *ip);
    void (*PacketsExchanged)(unsigned sent, unsigned received);
    void (*LastLogonTime)(const wch *time);
    void (*PinRequest)(const wch *message);
    void (*InternetError)(void);
    void (*XAuthRequest)(void);
    void (*SAMLRequest)(const wch *url, const wch *urlResult, const wch *controller, const wch *postData);
    void (*VPNProfiles)(int count, const VPN_PROFILE *profiles);
    void (*CertificateList)(int count, const CERTIFICATE *certificates);
    void (*AuthProfileList)(const AUTH_PROFILE_LIST *list);
    void (*Banner)(const wch *text);
    void (*PluginState)(int state);
} GUI;

/* The values of the bridge's enums. */
enum { ST_PROFILE_LIST, AT_PROFILE_LIST, ROLE_SELECTION_DATA, DOWNLOAD };
enum { STATUS_SUCCESS, STATUS_ERROR };
enum { OPP_CONNECTING, OPP_CONNECTED, OPP_DISCONNECTING, OPP_DISCONNECTED, OPP_NO_PROFILE };
enum { NETWORK_UNTRUSTED = 3 };
enum { FULL_TUNNEL = 2 };
enum { SECURITY_SSL = 1, SECURITY_IPSEC };
enum { PLUGIN_RUNNING, PLUGIN_BLOCKED_TEMPORARILY };
enum { STORE_CURRENT_USER = 1 };
/* Auth types of a profile; the auth profiles offered carry the same names. */
enum { AUTH_NONE, AUTH_XAUTH, AUTH_SAML, AUTH_PIN, AUTH_CERTIFICATE, AUTH_BANNER, AUTH_COUNT };
static const PROPERTY AUTH_METHODS[AUTH_COUNT] = {
    { u"none", u"No authentication" }, { u"xauth", u"User name and password" },
    { u"saml", u"Single sign-on" }, { u"pin", u"Token PIN" },
    { u"certificate", u"Client certificate" }, { u"banner", u"Login banner" } };
/* What the engine waits on. */
enum { WAIT_NONE, WAIT_CREDENTIALS, WAIT_PIN, WAIT_CERTIFICATE, WAIT_BANNER, WAIT_INTERNET, WAIT_PROFILE_CHOICE };

#define TEXT_MAX 1024
static const GUI *gui;
static FILE *logFile;
static int hasProfile, connected, waiting, authType, chosenCertificate = -1;
static unsigned requests, events;
static wch url[TEXT_MAX], user[TEXT_MAX], profile[TEXT_MAX], host[TEXT_MAX], downloadTime[64], logonTime[64];

/* ---- UTF-16 helpers ---- */
static size_t wlen(const wch *s) { size_t n = 0; while (s && s[n]) n++; return n; }

/* Copies s (NULL as empty) into dst; ASCII s comes from the machine (host name, addresses). */
static wch *wcopy(wch *dst, size_t cap, const wch *s)
{
    size_t n = wlen(s);
    if (n >= cap) n = cap - 1;
    if (n) memcpy(dst, s, n * sizeof(wch));
    dst[n] = 0;
    return dst;
}

static wch *widen(wch *dst, size_t cap, const char *s)
{
    size_t n = 0;
    for (; s && s[n] && n < cap - 1; n++) dst[n] = (unsigned char)s[n];
    dst[n] = 0;
    return dst;
}

/* Appends each string up to a NULL. */
static wch *wjoin(wch *dst, size_t cap, ...)
{
    va_list args;
    const wch *part;
    size_t n = 0;
    dst[0] = 0;
    va_start(args, cap);
    while ((part = va_arg(args, const wch *)) != NULL) {
        size_t k = wlen(part);
        if (n + k >= cap) k = cap - 1 - n;
        memcpy(dst + n, part, k * sizeof(wch));
        n += k;
        dst[n] = 0;
    }
    va_end(args);
    return dst;
}

static int wsame(const wch *a, const wch *b)
{
    size_t i = 0;
    for (; a[i] && b[i]; i++) {
        wch x = a[i] >= 'A' && a[i] <= 'Z' ? a[i] + 32 : a[i];
        wch y = b[i] >= 'A' && b[i] <= 'Z' ? b[i] + 32 : b[i];
        if (x != y) return 0;
    }
    return a[i] == b[i];
}

static int blank(const wch *s)
{
    for (; s && *s; s++) if (*s != ' ' && *s != '\t') return 0;
    return 1;
}

/* Writes s to the log as UTF-8. */
static void logText(const wch *s)
{
    for (; s && *s; s++) {
        unsigned c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80) fputc((int)c, logFile);
        else if (c < 0x800) fprintf(logFile, "%c%c", 0xC0 | (c >> 6), 0x80 | (c & 0x3F));
        else if (c < 0x10000) fprintf(logFile, "%c%c%c", 0xE0 | (c >> 12), 0x80 | ((c >> 6) & 0x3F), 0x80 | (c & 0x3F));
        else fprintf(logFile, "%c%c%c%c", 0xF0 | (c >> 18), 0x80 | ((c >> 12) & 0x3F), 0x80 | ((c >> 6) & 0x3F), 0x80 | (c & 0x3F));
    }
}

static void logLine(const char *what, const wch *detail)
{
    if (!logFile) return;
    fprintf(logFile, "[engine] %s ", what);
    logText(detail);
    fputc('\n', logFile);
    fflush(logFile);
}

static void now(wch *dst, size_t cap, long offsetDays)
{
    char text[64];
    time_t t = time(NULL) + offsetDays * 86400L;
    strftime(text, sizeof text, offsetDays ? "%Y-%m-%d" : "%Y-%m-%d %H:%M:%S", localtime(&t));
    widen(dst, cap, text);
}

static const char *logPath(void)
{
    const char *path = getenv("VIA_PLUGIN_LOG");
    return path && *path ? path : "VIAPlugin.log";
}

/* ---- answers ---- */
#define RAISE(callback, ...) do { if (gui && gui->callback) { if (connected) events++; gui->callback(__VA_ARGS__); } } while (0)

static void profileStatus(int operation, int status, const wch *message)
{
    logLine("profile status:", message);
    RAISE(ProfileOperationStatus, operation, status, message);
}

static void vpnStatus(int operation, int status, const wch *message)
{
    logLine("vpn status:", message);
    RAISE(VPNStatus, operation, status, message);
}

/* The host part of the gateway address: after "scheme://", up to a port, path or query. */
static void hostOf(const wch *address, wch *dst, size_t cap)
{
    const wch *start = address, *end;
    for (const wch *p = address; p[0]; p++)
        if (p[0] == ':' && p[1] == '/' && p[2] == '/') { start = p + 3; break; }
    for (end = start; *end && *end != '/' && *end != ':' && *end != '?'; end++) {}
    size_t n = (size_t)(end - start) < cap ? (size_t)(end - start) : cap - 1;
    memcpy(dst, start, n * sizeof(wch));
    dst[n] = 0;
}

static void sendProfiles(void)
{
    wch certificateName[TEXT_MAX] = u"";
    PROPERTY server[1] = { { url, host } };
    PROPERTY method[1] = { AUTH_METHODS[authType] };
    PROFILE_PROPERTY details[3] = {
        { u"Server", url, 1, server, 0 },
        { u"Authentication", AUTH_METHODS[authType].name, 1, method, 0 },
        { u"Certificate", certificateName, 0, NULL, chosenCertificate } };
    if (chosenCertificate >= 0) wjoin(certificateName, TEXT_MAX, blank(user) ? profile : user, NULL);
    VPN_PROFILE vpnProfile = { profile, user, u"User", downloadTime, 2, AUTH_METHODS[authType].description, 0,
                               authType == AUTH_CERTIFICATE ? 3 : 2, details };
    RAISE(VPNProfiles, 1, &vpnProfile);
}

static void sendNetwork(void)
{
    char name[256] = "localhost", ifName[IF_NAMESIZE + 1] = "lo", address[INET_ADDRSTRLEN] = "", path[300];
    struct ifaddrs *list, *it;
    int mbps = 0;
    wch id[256], type[64], local[64];
    gethostname(name, sizeof name - 1);
    if (getifaddrs(&list) == 0) {
        for (it = list; it; it = it->ifa_next) {
            if (!it->ifa_addr || it->ifa_addr->sa_family != AF_INET) continue;
            int loopback = (it->ifa_flags & IFF_LOOPBACK) != 0;
            if (address[0] && loopback) continue;
            inet_ntop(AF_INET, &((struct sockaddr_in *)it->ifa_addr)->sin_addr, address, sizeof address);
            snprintf(ifName, sizeof ifName, "%s", it->ifa_name);
            if (!loopback) break;
        }
        freeifaddrs(list);
    }
    snprintf(path, sizeof path, "/sys/class/net/%s/speed", ifName);
    FILE *speed = fopen(path, "r");
    if (speed) { if (fscanf(speed, "%d", &mbps) != 1 || mbps < 0) mbps = 0; fclose(speed); }
    NETWORK_INFO info = { widen(id, 256, name), widen(type, 64, ifName), mbps > 2000 ? 2000000000 : mbps * 1000000,
                          widen(local, 64, address), host };
    RAISE(NetworkInformation, &info, NETWORK_UNTRUSTED, FULL_TUNNEL,
          url[0] == 'h' && url[4] == 's' ? SECURITY_SSL : SECURITY_IPSEC);
    if (connected) RAISE(VirtualIP, local);
}

static void sendPackets(void) { RAISE(PacketsExchanged, requests, events); }

static void block(int what)
{
    waiting = what;
    RAISE(PluginState, PLUGIN_BLOCKED_TEMPORARILY);
}

static void unblock(void)
{
    if (waiting) RAISE(PluginState, PLUGIN_RUNNING);
    waiting = WAIT_NONE;
}

static void finishConnect(void)
{
    unblock();
    connected = 1;
    requests = events = 0;
    now(logonTime, 64, 0);
    vpnStatus(OPP_CONNECTED, STATUS_SUCCESS, u"VPN tunnel is up");
    sendNetwork();
    RAISE(LastLogonTime, logonTime);
    sendPackets();
}

static void failConnect(const wch *message)
{
    unblock();
    vpnStatus(OPP_DISCONNECTED, STATUS_ERROR, message);
}

/* Connected, or connecting and waiting on the user's answer to a prompt. */
static int sessionActive(void) { return connected || (waiting >= WAIT_CREDENTIALS && waiting <= WAIT_BANNER); }

static void endSession(const wch *message)
{
    if (!sessionActive()) return;
    vpnStatus(OPP_DISCONNECTING, STATUS_SUCCESS, u"Disconnecting");
    unblock();
    connected = 0;
    vpnStatus(OPP_DISCONNECTED, STATUS_SUCCESS, message);
}

/* ---- exports ---- */
void fnClass_ANStoreGuiInterface(const GUI *table) { gui = table; }

int fnClass_ANPropSheetInterfacePreInit(void)
{
    if (!logFile) logFile = fopen(logPath(), "a");
    logLine("pre-initialise:", logFile ? u"log opened" : u"");
    return logFile != NULL;
}

void fnClass_ANPropSheetInterface(int a, int b)
{
    (void)a; (void)b;
    const wch *state = !hasProfile ? u"Download Profile"
                     : connected ? u"VPN tunnel is up"
                     : waiting ? u"Launching Profi" : u"Disconnected";
    logLine("initialise:", state);
    RAISE(InitStateResponse, state);
    if (hasProfile) sendProfiles();
    sendNetwork();
}

void fnClass_DownloadProfile(const wch *address, const wch *userName, const wch *password, const wch *profileName,
                             int auth, const wch *encodeType, const wch *certFilter, int certPort)
{
    (void)password; (void)encodeType; (void)certFilter; (void)certPort;
    logLine("download profile from", address);
    if (blank(address)) { profileStatus(DOWNLOAD, STATUS_ERROR, u"The gateway address is empty"); return; }
    wcopy(url, TEXT_MAX, address);
    wcopy(user, TEXT_MAX, userName);
    hostOf(url, host, TEXT_MAX);
    if (!host[0]) { waiting = WAIT_INTERNET; RAISE(InternetError); return; }
    if (blank(profileName)) {
        /* No profile chosen yet: offer the gateway's auth profiles, only those of the auth type
           asked for when one is given. */
        int from = auth > AUTH_NONE && auth < AUTH_COUNT ? auth : AUTH_XAUTH;
        AUTH_PROFILE_LIST offer = { u"Authentication profiles", host, from == auth ? 1 : AUTH_COUNT - from, &AUTH_METHODS[from] };
        waiting = WAIT_PROFILE_CHOICE;
        RAISE(AuthProfileList, &offer);
        profileStatus(from == auth ? AT_PROFILE_LIST : ST_PROFILE_LIST, STATUS_SUCCESS, u"Choose an authentication profile");
        return;
    }
    waiting = WAIT_NONE;
    wcopy(profile, TEXT_MAX, profileName);
    authType = auth > AUTH_NONE && auth < AUTH_COUNT ? auth : AUTH_NONE;
    for (int i = 1; i < AUTH_COUNT && auth == AUTH_NONE; i++)
        if (wsame(profileName, AUTH_METHODS[i].name)) authType = i;
    hasProfile = 1;
    connected = 0;
    chosenCertificate = -1;
    now(downloadTime, 64, 0);
    sendProfiles();
    profileStatus(DOWNLOAD, STATUS_SUCCESS, u"Profile downloaded");
    vpnStatus(OPP_DISCONNECTED, STATUS_SUCCESS, u"Disconnected");
}

void fnClass_CancelDownloadProfile(void)
{
    logLine("cancel download", u"");
    waiting = WAIT_NONE;
    profileStatus(ROLE_SELECTION_DATA, STATUS_SUCCESS, u"Download cancelled");
}

void fnClass_ANPropSheetInterfaceIErrorDlg(int response)
{
    if (waiting != WAIT_INTERNET) return;
    waiting = WAIT_NONE;
    /* Continuing retries the gateway, which still has no host to reach. */
    profileStatus(DOWNLOAD, STATUS_ERROR, response == 0 ? u"The gateway cannot be reached" : u"Download cancelled");
}

void fnClass_ConnectVPN(void)
{
    wch first[TEXT_MAX], second[TEXT_MAX], third[TEXT_MAX];
    if (!hasProfile) { vpnStatus(OPP_NO_PROFILE, STATUS_ERROR, u"There is no VPN profile to connect"); return; }
    if (connected) { vpnStatus(OPP_CONNECTED, STATUS_SUCCESS, u"VPN tunnel is up"); return; }
    vpnStatus(OPP_CONNECTING, STATUS_SUCCESS, u"Connecting");
    switch (authType) {
    case AUTH_XAUTH:
        block(WAIT_CREDENTIALS);
        RAISE(XAuthRequest);
        break;
    case AUTH_SAML:
        block(WAIT_CREDENTIALS);
        RAISE(SAMLRequest, wjoin(first, TEXT_MAX, url, u"/saml/login", NULL), wjoin(second, TEXT_MAX, url, u"/saml/result", NULL),
              host, wjoin(third, TEXT_MAX, u"profile=", profile, u"&user=", user, NULL));
        break;
    case AUTH_PIN:
        block(WAIT_PIN);
        RAISE(PinRequest, wjoin(first, TEXT_MAX, u"Enter the PIN for ", profile, NULL));
        break;
    case AUTH_CERTIFICATE: {
        /* The user's certificate issued by the gateway, and an expired one of the same name. */
        char serialText[17];
        unsigned serial = 2166136261u;
        for (const wch *p = profile; *p; p++) serial = (serial ^ *p) * 16777619u;
        snprintf(serialText, sizeof serialText, "%08X", serial);
        wjoin(first, TEXT_MAX, blank(user) ? profile : user, NULL);
        wjoin(second, TEXT_MAX, host, u" CA", NULL);
        wch valid[64], expired[64], number[17];
        now(valid, 64, 365);
        now(expired, 64, -365);
        widen(number, 17, serialText);
        CERTIFICATE certificates[2] = {
            { first, STORE_CURRENT_USER, second, valid, u"valid", number, 0, chosenCertificate == 0 },
            { first, STORE_CURRENT_USER, second, expired, u"expired", number, 1, chosenCertificate == 1 } };
        block(WAIT_CERTIFICATE);
        RAISE(CertificateList, 2, certificates);
        break;
    }
    case AUTH_BANNER:
        block(WAIT_BANNER);
        RAISE(Banner, wjoin(first, TEXT_MAX, u"<html><body>Access to ", host, u" is for authorised users only.</body></html>", NULL));
        break;
    default:
        finishConnect();
    }
}

void fnClass_SendXAuthDetails(int reaction, const wch *userName, const wch *password)
{
    if (waiting != WAIT_CREDENTIALS) return;
    if (reaction != 0) { failConnect(u"Authentication cancelled"); return; }
    if (blank(userName) || blank(password)) { RAISE(XAuthRequest); return; }
    wcopy(user, TEXT_MAX, userName);
    finishConnect();
}

void fnClass_OnUserPin(int code, const wch *pin)
{
    if (waiting != WAIT_PIN) return;
    if (code != 0) { failConnect(u"PIN entry cancelled"); return; }
    if (blank(pin)) { RAISE(PinRequest, u"The PIN is empty, enter the PIN again"); return; }
    finishConnect();
}

void fnClass_PassCertSelectionIndex(int choice, int index)
{
    if (waiting != WAIT_CERTIFICATE) return;
    if (choice != 0 || index < 0 || index > 1) { failConnect(u"Certificate selection cancelled"); return; }
    if (index == 1) { failConnect(u"The selected certificate has expired"); return; }
    chosenCertificate = index;
    sendProfiles();
    finishConnect();
}

void fnClass_OnBannerAgree(int agree)
{
    if (waiting != WAIT_BANNER) return;
    if (agree) finishConnect(); else failConnect(u"The banner was declined");
}

void fnClass_ANPropSheetInterfaceDisconnect(int a, int b)
{
    (void)a; (void)b;
    if (!hasProfile) { vpnStatus(OPP_NO_PROFILE, STATUS_SUCCESS, u""); return; }
    if (!sessionActive()) { vpnStatus(OPP_DISCONNECTED, STATUS_SUCCESS, u"Disconnected"); return; }
    endSession(u"Disconnected");
}

void fnClass_ANClearVPNProfiles(void)
{
    logLine("clear profiles", profile);
    connected = 0;
    waiting = WAIT_NONE;
    hasProfile = 0;
    profile[0] = 0;
    vpnStatus(OPP_NO_PROFILE, STATUS_SUCCESS, u"");
}

void fnClass_ANRefreshVPNProfile(int fromSystemTray)
{
    logLine("refresh profile", fromSystemTray ? u"from the tray" : u"from settings");
    if (!hasProfile) { profileStatus(DOWNLOAD, STATUS_ERROR, u"There is no VPN profile to refresh"); return; }
    if (connected) requests++;
    sendProfiles();
    if (connected) sendPackets();
}

void fnClass_ANSystemStateChange(unsigned diagnosticFlag, unsigned logOffFlag)
{
    wch text[64];
    char flags[48];
    snprintf(flags, sizeof flags, "diagnostic %u, log off %08X", diagnosticFlag, logOffFlag);
    logLine("system state change:", widen(text, 64, flags));
    if (logOffFlag & 0x80000000u) endSession(u"The user logged off");
    else if (diagnosticFlag == 0) endSession(u"The system is shutting down");
    else if (diagnosticFlag == 4) endSession(u"The system is suspending");
    else if (connected) sendNetwork();
}

void fnClass_ExitAPP(void)
{
    logLine("application exits", u"");
    connected = 0;
    waiting = WAIT_NONE;
}

void fnClass_DebugPrint(unsigned level, unsigned category, const wch *file, const wch *function, int line, const wch *message)
{
    if (!logFile) return;
    fprintf(logFile, "[%u] [%08X] ", level, category);
    logText(file);
    fputc(':', logFile);
    logText(function);
    fprintf(logFile, ":%d ", line);
    logText(message);
    fputc('\n', logFile);
    fflush(logFile);
}

void fnClass_ClearLog(void)
{
    if (logFile) fclose(logFile);
    logFile = fopen(logPath(), "w");
}

/* Hands the log over as a copy beside it (the stand-in has nowhere to send it). */
void fnClass_SendLog(void)
{
    char sent[4096];
    int c;
    if (logFile) fflush(logFile);
    snprintf(sent, sizeof sent, "%s.sent", logPath());
    FILE *in = fopen(logPath(), "r"), *out = fopen(sent, "w");
    while (in && out && (c = fgetc(in)) != EOF) fputc(c, out);
    if (in) fclose(in);
    if (out) fclose(out);
}

void close_log(void)
{
    if (logFile) fclose(logFile);
    logFile = NULL;
}
