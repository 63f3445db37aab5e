"""Writes the character fixtures apart from Player's own writer: python3 make_fixtures.py [version ...]
(default 39 and 12), each as v<version>.plr. Layout: Player.GetVersion39 and GetVersionOld."""
import struct, sys
from cryptography.hazmat.primitives import padding
from cryptography.hazmat.primitives.ciphers import Cipher, algorithms, modes

def s(text):
    data, n, out = text.encode(), len(text.encode()), b""
    while n >= 0x80:
        out, n = out + bytes([n & 0x7F | 0x80]), n >> 7
    return out + bytes([n]) + data

i32, u8 = (lambda v: struct.pack("<i", v)), (lambda v: bytes([v]))

def player(v):
    new, prefixes = v >= 39, v >= 36
    item = lambda ID, name, stack: (i32(ID) if new else s(name)) + i32(stack)
    out = i32(v) + s("Tester")
    out += u8(1) if v >= 17 else (u8(1) if v >= 10 else b"")   # difficulty, or the hardcore flag
    out += i32(5) + (u8(0) if v > 17 else b"")                  # hair 5: female where inferred
    out += i32(300) + i32(400) + i32(100) + i32(200)
    out += b"".join(u8(10 * c) + u8(10 * c + 1) + u8(10 * c + 2) for c in range(7))
    for a in range(11 if v >= 6 else 8):
        out += (i32(89 if a == 0 else 0) if new else s("Copper Helmet" if a == 0 else "")) + (u8(0) if prefixes else b"")
    for k in range(48 if v >= 15 else 44):
        out += (item(1, "Iron Pickaxe", 1) if k == 0 else item(8, "Torch", 99) if k == 5 else item(0, "", 0)) + (u8(39 if k == 0 else 0) if prefixes else b"")
    for k in range(40 if v >= 20 else 20):
        out += (item(28, "Healing Potion", 3) if k == 2 else item(0, "", 0)) + (u8(0) if prefixes else b"")
    if v >= 11:
        out += i32(1) + i32(3600) + i32(26) + i32(18000) + i32(0) * 16
    out += i32(100) + i32(200) + i32(1234) + s("World A") + i32(-1)
    return out + (u8(1) if v >= 16 else b"")

key = "h3y_gUyZ".encode("utf-16-le")
for v in map(int, sys.argv[1:] or [39, 12]):
    pad = padding.PKCS7(128).padder()
    enc = Cipher(algorithms.AES(key), modes.CBC(key)).encryptor()
    open("v%d.plr" % v, "wb").write(enc.update(pad.update(player(v)) + pad.finalize()) + enc.finalize())
