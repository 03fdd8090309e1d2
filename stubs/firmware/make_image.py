#!/usr/bin/env python3
# Stand-in for the pipette firmware image that the installer places beside E4UpgradeTool.exe as
# E4UPGRADE.dfu (the real firmware is not part of this repository). Writes a DfuSe file of one
# target with one element of 16 KiB of patterned data at 0x08003800, firmware version (bcdDevice)
# 0x0105, VID 0483 PID DF11; `dfu-suffix -c E4UPGRADE.dfu` checks its suffix and CRC.
import struct, zlib
data = bytes((i * 7 + (i >> 8)) & 0xFF for i in range(16384))
name = b"E4 firmware stand-in".ljust(255, b"\0")
elem = struct.pack("<II", 0x08003800, len(data)) + data
target = b"Target" + struct.pack("<BI", 0, 1) + name + struct.pack("<II", len(elem), 1) + elem
body = b"DfuSe" + struct.pack("<BIB", 1, 11 + len(target) + 16, 1) + target
body += struct.pack("<HHHH", 0x0105, 0xDF11, 0x0483, 0x011A) + b"UFD" + bytes([16])
crc = zlib.crc32(body) ^ 0xFFFFFFFF          # DfuSe: reflected CRC32, no final xor
open("E4UPGRADE.dfu", "wb").write(body + struct.pack("<I", crc))
