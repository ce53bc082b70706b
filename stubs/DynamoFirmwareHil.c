/*
 * Stand-in for DynamoFirmwareHil.dll, the cabinet interface's firmware built for the PC.
 * The real library is not part of this project; this one lets FirmwareHilBridge (the virtual
 * rig and the --self-test) run. It keeps what it is told and reports it back:
 *   - host command 2 sets outputs, shaker and FFB; 3 the profile override; 8 the layout mode;
 *     13 the MVS slot and its two LED values, as given;
 *   - after every packet, hil_send_raw_hid_cmd writes the 64-byte telemetry report into the
 *     buffer (the layout DynamoHidClient.ParseTelemetryReport reads);
 *   - hil_step_ms counts one SPI transaction and one joy report per ms, gives the FFB byte as
 *     serial and parallel FFB and the hsync from hil_set_hsync_hz in tenths of kHz.
 * The firmware's own rules are NOT here: profile auto-detect, calibration and curves, free play,
 * idle attract, sync-guard, autofire, lockout, MVS slot cycling and BCD latching, the Nintendo
 * scan, the shifter decode, pulses and the CDC console. What depends only on them reads 0
 * (ActiveProfile without an override, ShifterGear, scan latency, video/amp enables, ...).
 */
#include <stdint.h>
#include <string.h>

#if defined(_WIN32)
#define HIL_EXPORT __declspec(dllexport)
#else
#define HIL_EXPORT __attribute__((visibility("default")))
#endif

/* FirmwareHilBridge's HilSnapshotNative, Pack = 1, UIntPtr fields pointer-sized. */
#pragma pack(push, 1)
typedef struct {
    uint8_t adapter;
    uint8_t opto_net;
    uint8_t exp_net;
    uint8_t coin2_net;
    uintptr_t spi_transactions;
    uintptr_t joy_reports;
    uint8_t parallel_ffb;
    uint8_t serial_ffb;
    uint8_t video_enabled;
    uint8_t amp_unmuted;
    uint16_t measured_tenths;
    uint8_t mvs_slot;
    uint8_t mvs_led1_bcd;
    uint8_t mvs_led2_bcd;
    uintptr_t spi_contention;
} HilSnapshot;
#pragma pack(pop)

static struct {
    uint8_t adapter, opto, coin2, pot_connected, cab5v;
    uint32_t exp;
    uint16_t pot_mv[8];
    uint8_t jvs_plugged;
    uint16_t outputs;
    uint8_t shaker, ffb, override, modern;
    uint8_t mvs_slot, mvs_led1, mvs_led2;
    uint32_t hsync_hz, uptime_ms;
    uintptr_t spi_transactions, joy_reports;
} hil;

static void put16(uint8_t *p, uint16_t v) { p[0] = (uint8_t)v; p[1] = (uint8_t)(v >> 8); }
static void put32(uint8_t *p, uint32_t v) { put16(p, (uint16_t)v); put16(p + 2, (uint16_t)(v >> 16)); }

HIL_EXPORT void hil_init(void)
{
    memset(&hil, 0, sizeof hil);
    hil.adapter = 0xF;
    hil.override = 255;
}

HIL_EXPORT void hil_set_harness_inputs(uint8_t adapterId4Bit, uint8_t optoGndMask, uint32_t expGndMask, uint8_t coin2Gnd,
                                       const uint16_t *potMv8, uint8_t potConnectedMask, uint8_t cab5VOn)
{
    hil.adapter = adapterId4Bit & 0xF;
    hil.opto = optoGndMask;
    hil.exp = expGndMask;
    hil.coin2 = coin2Gnd;
    memcpy(hil.pot_mv, potMv8, sizeof hil.pot_mv);
    hil.pot_connected = potConnectedMask;
    hil.cab5v = cab5VOn;
}

HIL_EXPORT void hil_set_jvs_slave(uint8_t plugged, uint32_t switches, const uint16_t *analogs12_6)
{
    (void)switches;
    (void)analogs12_6;
    hil.jvs_plugged = plugged;
}

HIL_EXPORT void hil_send_cdc_ascii(const char *asciiLine)
{
    (void)asciiLine; /* the CDC console is not in this stand-in */
}

HIL_EXPORT void hil_set_hsync_hz(uint32_t hz)
{
    hil.hsync_hz = hz;
}

static uint8_t hat_dir(uint32_t sw)
{
    int up = (sw >> 8) & 1, dn = (sw >> 9) & 1, lt = (sw >> 10) & 1, rt = (sw >> 11) & 1;
    int y = up - dn, x = rt - lt;
    /* 0 = N, clockwise to 7 = NW; 15 = centred */
    static const uint8_t dirs[3][3] = { { 5, 4, 3 }, { 6, 15, 2 }, { 7, 0, 1 } };
    return dirs[y + 1][x + 1];
}

HIL_EXPORT void hil_send_raw_hid_cmd(uint8_t *pkt)
{
    switch (pkt[0]) {
    case 2:
        hil.outputs = (uint16_t)(pkt[2] | pkt[3] << 8);
        hil.shaker = pkt[8];
        hil.ffb = pkt[9];
        break;
    case 3: hil.override = pkt[1]; break;
    case 8: hil.modern = pkt[1] != 0; break;
    case 13:
        hil.mvs_slot = pkt[1];
        hil.mvs_led1 = pkt[8];
        hil.mvs_led2 = pkt[9];
        break;
    default: break;
    }

    uint32_t buttons = hil.exp | hil.opto | (hil.coin2 ? 1u << 17 : 0);
    memset(pkt, 0, 64);
    pkt[0] = 2;
    pkt[1] = hil.override != 255 ? hil.override : 0;
    pkt[2] = (uint8_t)((hil.cab5v ? 0x01 : 0) | (hil.jvs_plugged ? 0x02 : 0) | (hil.modern ? 0x10 : 0));
    put32(pkt + 3, buttons);
    put32(pkt + 7, buttons);
    for (int i = 0; i < 8; i++) {
        uint16_t raw = (hil.pot_connected >> i) & 1 ? (uint16_t)(hil.pot_mv[i] * 4095u / 5000u) : 0;
        int axis = ((int)raw - 2048) * 16;
        if (axis > 32767) axis = 32767;
        if (axis < -32767) axis = -32767;
        put16(pkt + 11 + i * 2, raw);
        put16(pkt + 27 + i * 2, (uint16_t)(int16_t)axis);
    }
    pkt[43] = (uint8_t)(hat_dir(buttons) | hil.adapter << 4);
    put16(pkt + 45, hil.outputs);
    pkt[47] = hil.shaker;
    pkt[48] = hil.ffb;
    pkt[49] = hil.override;
    put32(pkt + 50, hil.uptime_ms);
    memcpy(pkt + 58, hil.jvs_plugged ? "JVS-IO" : "NO-JVS", 6);
}

HIL_EXPORT void hil_step_ms(uint32_t numMs, HilSnapshot *snap)
{
    hil.uptime_ms += numMs;
    hil.spi_transactions += numMs;
    hil.joy_reports += numMs;

    memset(snap, 0, sizeof *snap);
    snap->adapter = hil.adapter;
    snap->opto_net = hil.opto;
    snap->exp_net = (uint8_t)hil.exp;
    snap->coin2_net = hil.coin2;
    snap->spi_transactions = hil.spi_transactions;
    snap->joy_reports = hil.joy_reports;
    snap->parallel_ffb = hil.ffb;
    snap->serial_ffb = hil.ffb;
    snap->measured_tenths = (uint16_t)(hil.hsync_hz / 100);
    snap->mvs_slot = hil.mvs_slot;
    snap->mvs_led1_bcd = hil.mvs_led1;
    snap->mvs_led2_bcd = hil.mvs_led2;
}
