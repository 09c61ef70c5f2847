#!/usr/bin/env python3
"""Writes the placeholder XACT audio that Game1.Initialize opens: audio.xgs, Wave Bank.xwb
and Sound Bank.xsb. Every cue plays one silent 16-bit mono PCM wave of its own."""
import struct

RATE = 8000
CUES = [(f"track{i}", 3.0) for i in range(6)] + [
    (name, 0.1) for name in ("click", "move", "window", "whoosh", "gun", "safe", "thud", "laugh", "siren")]
BANK = b"Wave Bank"

def u32s(*values):
    return struct.pack(f"<{len(values)}I", *values)

def write(name, data):
    with open(name, "wb") as f:
        f.write(data)

# Global settings: one category, no variables, RPCs or DSP presets
categories = struct.pack("<BHHBHBB", 0xFF, 0, 0, 0, 0xFFFF, 0xB4, 0x02)
names = b"Global\0"
end = 77 + len(categories) + len(names)
write("audio.xgs", b"XGSF" + struct.pack("<HHHIIBHHHHHHH", 46, 42, 0, 0, 0, 3, 1, 0, 0, 0, 0, 0, 0)
      + u32s(77, end, end, end, end, end, 77 + len(categories), end, end, end, end) + categories + names)

# Wave bank: bank data, one 24-byte metadata entry a wave, then the silent samples
waves = [bytes(int(RATE * seconds) * 2) for _, seconds in CUES]
metadata, data = b"", b""
for wave in waves:
    fmt = 0x80000000 | (2 << 23) | (RATE << 5) | (1 << 2)
    metadata += u32s((len(wave) // 2) << 4, fmt, len(data), len(wave), 0, 0)
    data += wave
bank = u32s(0, len(waves)) + BANK.ljust(64, b"\0") + u32s(24, 64, 0, 0) + bytes(8)
meta_at = 52 + len(bank)
data_at = meta_at + len(metadata)
write("Wave Bank.xwb", b"WBND" + u32s(46, 44, 52, len(bank), meta_at, len(metadata), data_at, 0, data_at, 0,
                                      data_at, len(data)) + bank + metadata + data)

# Sound bank: simple cue i plays sound i, which plays wave i of the one wave bank
cue_names = b"".join(name.encode() + b"\0" for name, _ in CUES)
bank_names_at = 74 + 64
cues_at = bank_names_at + 64
sounds_at = cues_at + 5 * len(CUES)
index_at = sounds_at + 12 * len(CUES)
names_at = index_at + 6 * len(CUES)
cues = b"".join(struct.pack("<BI", 0x04, sounds_at + 12 * i) for i in range(len(CUES)))
sounds = b"".join(struct.pack("<BHBhBHHB", 0, 0, 0xB4, 0, 0, 12, i, 0) for i in range(len(CUES)))
offsets, at = b"", names_at
for name, _ in CUES:
    offsets += struct.pack("<IH", at, 0xFFFF)
    at += len(name) + 1
none = 0xFFFFFFFF
write("Sound Bank.xsb", b"SDBK" + struct.pack("<HHHIIBHHHHBHHH", 46, 43, 0, 0, 0, 1, len(CUES), 0, 0, len(CUES), 1,
                                              len(CUES), len(cue_names), 0)
      + u32s(cues_at, none, names_at, none, none, none, bank_names_at, none, index_at, sounds_at)
      + b"Sound Bank".ljust(64, b"\0") + BANK.ljust(64, b"\0") + cues + sounds + offsets + cue_names)
