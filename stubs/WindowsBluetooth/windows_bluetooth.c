/*
 * Stand-in for the Windows Bluetooth radio API that 003's BluetoothRadio calls:
 * BluetoothFindFirstRadio, BluetoothFindNextRadio and BluetoothFindRadioClose (bthprops.cpl),
 * DeviceIoControl with IOCTL_BTH_GET_LOCAL_INFO and CloseHandle (kernel32.dll). It lists the
 * simulated radio's host adapter while it is on, with the LMP version the simulated radio holds;
 * the simulated radio hands in the function that tells both through simulated_radio_register.
 * Built by stubs/SimulatedRadio/SimulatedRadio.csproj with gcc into bthprops.cpl and copied as
 * kernel32.dll.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define IOCTL_BTH_GET_LOCAL_INFO 0x00410000u

/* BTH_LOCAL_RADIO_INFO, laid out as 003's NativeMethods declares it */
typedef struct bth_device_info
{
    uint32_t flags;
    uint64_t address;
    uint32_t class_of_device;
    char name[248];
} bth_device_info;

typedef struct bth_radio_info
{
    uint64_t lmp_supported_features;
    uint16_t mfg;
    uint16_t lmp_subversion;
    uint8_t lmp_version;
} bth_radio_info;

typedef struct bth_local_radio_info
{
    bth_device_info local_info;
    uint32_t flags;
    uint16_t hci_revision;
    uint8_t hci_version;
    bth_radio_info radio_info;
} bth_local_radio_info;

/* An open radio handle: the LMP version of the adapter when it was found. */
typedef struct radio_handle
{
    int lmp_version;
} radio_handle;

/* Gives the host adapter's LMP version, or -1 while it is off. */
static int (*host_adapter_lmp_version)(void);

void simulated_radio_register(int (*lmp_version)(void))
{
    host_adapter_lmp_version = lmp_version;
}

/* The host has one adapter: a search finds it while it is on, and nothing after it. */
void *BluetoothFindFirstRadio(const void *find_radio_params, void **radio)
{
    int lmp_version = host_adapter_lmp_version != NULL ? host_adapter_lmp_version() : -1;
    radio_handle *handle;

    *radio = NULL;
    if (lmp_version < 0 || (handle = malloc(sizeof(radio_handle))) == NULL)
    {
        return NULL;
    }
    handle->lmp_version = lmp_version;
    *radio = handle;
    return malloc(1);
}

int BluetoothFindNextRadio(void *find, void **radio)
{
    *radio = NULL;
    return 0;
}

int BluetoothFindRadioClose(void *find)
{
    free(find);
    return 1;
}

int DeviceIoControl(void *device, uint32_t io_control_code, void *in_buffer, int in_buffer_size,
                    void *out_buffer, int out_buffer_size, int *bytes_returned, void *overlapped)
{
    bth_local_radio_info *info = out_buffer;

    if (io_control_code != IOCTL_BTH_GET_LOCAL_INFO || out_buffer_size < (int)sizeof(bth_local_radio_info))
    {
        return 0;
    }
    memset(info, 0, sizeof(bth_local_radio_info));
    info->radio_info.lmp_version = (uint8_t)((radio_handle *)device)->lmp_version;
    *bytes_returned = sizeof(bth_local_radio_info);
    return 1;
}

int CloseHandle(void *handle)
{
    free(handle);
    return 1;
}
