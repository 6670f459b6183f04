/*
 * Stand-in for the device library SLS60xCommandLib_win32.dll, which drives real light sources
 * and can't be had here. It simulates a bus with two light sources and one device that is not
 * a light source, with only the entry points that the plug-in's jobs call. Each returns 0 on
 * success and -1 for a handle that is not open. The build compiles it under the library's name
 * beside the assemblies that load it; on Windows the real library is used.
 */
#include <math.h>
#include <stdio.h>
#include <string.h>

typedef struct
{
    const char *serial;
    const char *info; /* fields separated by '&': kind, version, product, manufacturer, port */
    int isLightSource;
    int isOpen;
    int lamp, shutter, controlMode, darkMode, errorLed, sequence, warning, error;
    double power;
} Device;

static Device devices[] = {
    { "SIM00001", "Light source&1.0&SLS60x&Simulator&COM3", 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 50.0 },
    { "SIM00002", "Light source&1.0&SLS60x&Simulator&COM4", 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 50.0 },
    { "SIM00003", "Meter&1.0&Power meter&Simulator&COM5", 0, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0.0 },
};

#define DEVICE_COUNT ((int)(sizeof(devices) / sizeof(devices[0])))

/* The handle is the device's place on the bus, so the first light source opens as handle 0. */
static Device *OpenDevice(int hdl)
{
    return hdl >= 0 && hdl < DEVICE_COUNT && devices[hdl].isOpen ? &devices[hdl] : NULL;
}

#define DEVICE_OR_FAIL(hdl) Device *d = OpenDevice(hdl); if (d == NULL) return -1

static int FindLightSource(const char *serial)
{
    for (int i = 0; i < DEVICE_COUNT; i++)
    {
        if (devices[i].isLightSource && serial != NULL && strcmp(devices[i].serial, serial) == 0)
        {
            return i;
        }
    }
    return -1;
}

/* The simulated lamp warms the bulb, and the light guide when the shutter is open too. */
static double BulbTemperature(const Device *d) { return d->lamp ? 25.0 + d->power * 0.3 : 25.0; }
static double GuideTemperature(const Device *d) { return d->lamp && d->shutter ? 25.0 + d->power * 0.1 : 25.0; }

/* Writes "serial,info,serial,info,..." and returns the number of devices. */
int List(char *buffer, int size)
{
    int used = 0;
    buffer[0] = '\0';
    for (int i = 0; i < DEVICE_COUNT && used < size; i++)
    {
        used += snprintf(buffer + used, size - used, "%s%s,%s", i > 0 ? "," : "", devices[i].serial, devices[i].info);
    }
    return DEVICE_COUNT;
}

int Open(const char *serialNo, int nBaud, int timeout)
{
    int hdl = FindLightSource(serialNo);
    if (hdl >= 0)
    {
        devices[hdl].isOpen = 1;
    }
    return hdl;
}

int GetHandle(const char *serialNo)
{
    int hdl = FindLightSource(serialNo);
    return OpenDevice(hdl) != NULL ? hdl : -1;
}

int Close(int hdl)
{
    DEVICE_OR_FAIL(hdl);
    d->isOpen = 0;
    return 0;
}

/* One line whose space-separated token 3 is the hardware version and token 5 the firmware's. */
int GetId(int hdl, char *id)
{
    DEVICE_OR_FAIL(hdl);
    snprintf(id, 256, "%s SLS60x HW 1.0 FW 2.1\r", d->serial);
    return 0;
}

/* "lamp control dark shutter sequence warning error power bulb-temperature guide-temperature":
   control reports analog in as 2 and shutter in as 8, the power is in tenths of a percent. */
int GetStatus(int hdl, char *status)
{
    DEVICE_OR_FAIL(hdl);
    int control = ((d->controlMode & 1) ? 2 : 0) + ((d->controlMode & 2) ? 8 : 0);
    snprintf(status, 256, "%d %d %d %d %d %d %d %ld %.1f %.1f\r", d->lamp, control, d->darkMode, d->shutter,
             d->sequence, d->warning, d->error, lround(d->power * 10), BulbTemperature(d), GuideTemperature(d));
    return 0;
}

#define SETTER(name, field, type) int name(int hdl, type value) { DEVICE_OR_FAIL(hdl); d->field = value; return 0; }
#define GETTER(name, expression, type) int name(int hdl, type *value) { DEVICE_OR_FAIL(hdl); *value = (expression); return 0; }

SETTER(SetPowerIntensity, power, double)
SETTER(SetLampStatus, lamp, int)
SETTER(SetShutterStatus, shutter, int)
SETTER(SetControlMode, controlMode, int)
SETTER(SetDarkMode, darkMode, int)
SETTER(SetErrorLEDStatus, errorLed, int)
SETTER(SetSequenceStatus, sequence, int)

GETTER(GetPowerIntensity, d->power, double)
GETTER(GetLampStatus, d->lamp, int)
GETTER(GetShutterStatus, d->shutter, int)
GETTER(GetControlMode, d->controlMode, int)
GETTER(GetDarkMode, d->darkMode, int)
GETTER(GetErrorLEDStatus, d->errorLed, int)
GETTER(GetSequenceStatus, d->sequence, int)
GETTER(GetLampTemperature, BulbTemperature(d), double)
GETTER(GetLLGTemperature, GuideTemperature(d), double)
GETTER(GetErrorMessage, d->error, int)
GETTER(GetWarningMessage, d->warning, int)
/* Device state as the plug-in numbers it: 1 warning, 2 normal, 3 error. */
GETTER(GetDeviceState, d->error ? 3 : d->warning ? 1 : 2, int)
/* The simulated source runs closed loop (1), and its filter wheel is always in place. */
GETTER(GetOperationMode, 1, int)
GETTER(GetWheelStatus, 1, int)

/* For tests only: sets a device's warning and error flags as a fault would. */
int SimulateFault(int hdl, int warning, int error)
{
    DEVICE_OR_FAIL(hdl);
    d->warning = warning;
    d->error = error;
    return 0;
}
