/*
 * Stand-in for the device driver niusrp2: built with gcc into niusrp2.dll (an ELF shared object under
 * the name the plug-in imports). niUSRP_FindDevices_Fast reports the devices listed in the setting
 * NIUSRP_DEVICES: entries split by ';', each "address,serial,model"; an entry without the three fields is
 * an error. Network discovery is not rebuilt.
 */
#include <stdlib.h>
#include <string.h>

#define FIELD_LENGTH 128
#define INVALID_DEVICE_ENTRY -1

typedef struct
{
  char address[FIELD_LENGTH];
  char serialNumber[FIELD_LENGTH];
  char model[FIELD_LENGTH];
} UsrpDevice;

/* Copies the text up to the next ',' (or the end) into field, and returns what follows it. */
static const char *copyField(const char *text, char *field)
{
  size_t length = strcspn(text, ",");
  size_t kept = length < FIELD_LENGTH - 1 ? length : FIELD_LENGTH - 1;
  memcpy(field, text, kept);
  field[kept] = '\0';
  return text[length] == ',' ? text + length + 1 : text + length;
}

/*
 * With no array, sets *numDevices to the number of listed devices. With one, fills at most
 * devicesArraySize entries and sets *numDevices to the number filled. Returns 0, or a negative error
 * code, leaving *numDevices as it was, when an entry it reaches lacks a field.
 */
int niUSRP_FindDevices_Fast(int devicesArraySize, UsrpDevice *devices, int *numDevices)
{
  const char *setting = getenv("NIUSRP_DEVICES");
  char *list = strdup(setting != NULL ? setting : "");
  char *state = NULL;
  int count = 0;
  for (char *entry = strtok_r(list, ";", &state); entry != NULL; entry = strtok_r(NULL, ";", &state))
  {
    const char *serial = strchr(entry, ',');
    if (serial == NULL || strchr(serial + 1, ',') == NULL)
    {
      free(list);
      return INVALID_DEVICE_ENTRY;
    }
    if (devices != NULL)
    {
      if (count == devicesArraySize)
      {
        break;
      }
      copyField(copyField(copyField(entry, devices[count].address), devices[count].serialNumber), devices[count].model);
    }
    count++;
  }
  free(list);
  *numDevices = count;
  return 0;
}
