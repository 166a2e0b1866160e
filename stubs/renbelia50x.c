/* Stand-in for the module maker's native BLE library Renbelia50x.dll, which cannot be had: Mono loads
 * it as libRenbelia50x.so from the folder of VallaVio.dll. It has the six entry points Ble.cs imports
 * and works only through the callbacks Ble.cs hands it: each call sends a plain LE command frame
 * (service D1, the module stand-in answers opcode | 0x80 with a status) through Send, waits for the
 * answer through Receive, logs both through Log, and returns 0 only on a good answer.
 * Renbelia50xProcess turns the LE connection (D1 41) and disconnection (D1 42) events into the
 * Connect and Disconnect callbacks. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

typedef struct {
	uint8_t status;
	uint16_t handle;
	uint8_t peer_addr[6];
} le_conn_evt_st;

typedef struct {
	uint8_t status;
	uint16_t handle;
	uint8_t reason;
} le_disconnect_st;

typedef int (*send_function)(int32_t id, uint8_t *b, int32_t *len, int32_t timeout);
typedef int (*receive_function)(int32_t id, uint8_t *b, int32_t *len, int32_t timeout, uint32_t exp_event);
typedef int (*log_function)(int32_t id, int32_t type, char *b, int32_t *len);
typedef void (*connect_function)(le_conn_evt_st e);
typedef void (*disconnect_function)(le_disconnect_st e);

#define LE 0xD1
#define TIMEOUT 1000
enum { LOG_REQUEST = 4, LOG_RESPONSE = 5, LOG_EVENT = 6 };

static send_function Send;
static receive_function Receive;
static log_function Log;
static connect_function Connect;
static disconnect_function Disconnect;

/* "uart bytes/name/field|field", as Ble.cs splits it */
static void log_frame(int type, const uint8_t *f, int len, const char *name, const char *fields)
{
	char s[1024];
	int n = 0;
	int32_t l;

	for (int i = 0; i < len && n < 600; i++)
		n += sprintf(s + n, "%02x ", f[i]);
	n += snprintf(s + n, sizeof s - n, "/%s/%s", name, fields);
	l = n;
	Log(0, type, s, &l);
}

/* one LE command: its frame sent, its answer awaited and checked */
static int request(uint8_t opcode, const char *name, const uint8_t *params, int plen)
{
	uint8_t f[7 + 256], a[64];
	int32_t len = 7 + plen, alen = sizeof a;
	char fields[32];

	f[0] = len & 0xFF;
	f[1] = (len >> 8) & 0xFF;
	f[2] = len >> 16;
	f[3] = LE;
	f[4] = opcode;
	f[5] = plen & 0xFF;
	f[6] = plen >> 8;
	if (plen > 0)
		memcpy(f + 7, params, plen);
	log_frame(LOG_REQUEST, f, len, name, "");

	if (Send(0, f, &len, TIMEOUT) != 0)
		return -1;
	if (Receive(0, a, &alen, TIMEOUT, (uint32_t)LE << 24 | (uint32_t)(opcode | 0x80) << 16) != 0)
		return -1;
	alen = a[0] | a[1] << 8 | a[2] << 16;
	snprintf(fields, sizeof fields, "status 0x%02x", a[7]);
	log_frame(LOG_RESPONSE, a, alen, name, fields);
	return alen == 8 && a[7] == 0x00 ? 0 : -1;
}

/* length and bytes of a name */
static int put_name(uint8_t *p, const char *name)
{
	size_t n = strlen(name);

	if (n > 248)
		n = 248;
	p[0] = (uint8_t)n;
	memcpy(p + 1, name, n);
	return 1 + (int)n;
}

int Renbelia50xBleInit(send_function send, receive_function receive, log_function log,
		       connect_function connect, disconnect_function disconnect)
{
	Send = send;
	Receive = receive;
	Log = log;
	Connect = connect;
	Disconnect = disconnect;
	return send && receive && log ? 0 : -1;
}

/* the maker's demo: LE ready, then a GATT service with the manufacturer and device names */
int Renbelia50xBleDemo(const char *ManufacturerName, const char *DeviceName)
{
	uint8_t p[2 * 249];
	int n = put_name(p, ManufacturerName);

	n += put_name(p + n, DeviceName);
	if (request(0x01, "LE init", NULL, 0) != 0)
		return -1;
	return request(0x02, "GATT demo service", p, n);
}

int Renbelia50xBleAdvertiseStart(const char *AdvertiseName)
{
	uint8_t p[249];

	return request(0x03, "advertise start", p, put_name(p, AdvertiseName));
}

int Renbelia50xBleAdvertiseStop(void)
{
	return request(0x04, "advertise stop", NULL, 0);
}

/* the demo service's value */
int Renbelia50xBleUpdate(int value)
{
	uint8_t p[4] = { value & 0xFF, (value >> 8) & 0xFF, (value >> 16) & 0xFF, (value >> 24) & 0xFF };

	return request(0x05, "update", p, 4);
}

int Renbelia50xProcess(uint8_t *b)
{
	int len = b[0] | b[1] << 8 | b[2] << 16;
	char fields[64];

	if (b[3] == LE && b[4] == 0x41 && len == 7 + 9) {
		le_conn_evt_st e;

		e.status = b[7];
		e.handle = b[8] | b[9] << 8;
		memcpy(e.peer_addr, b + 10, 6);
		snprintf(fields, sizeof fields, "status 0x%02x|handle 0x%04x", e.status, e.handle);
		log_frame(LOG_EVENT, b, len, "LE connection", fields);
		if (Connect)
			Connect(e);
	} else if (b[3] == LE && b[4] == 0x42 && len == 7 + 4) {
		le_disconnect_st e;

		e.status = b[7];
		e.handle = b[8] | b[9] << 8;
		e.reason = b[10];
		snprintf(fields, sizeof fields, "status 0x%02x|handle 0x%04x|reason 0x%02x", e.status, e.handle, e.reason);
		log_frame(LOG_EVENT, b, len, "LE disconnection", fields);
		if (Disconnect)
			Disconnect(e);
	} else {
		snprintf(fields, sizeof fields, "service 0x%02x|opcode 0x%02x", b[3], b[4]);
		log_frame(LOG_EVENT, b, len, "event", fields);
	}
	return 0;
}
