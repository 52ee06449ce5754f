#!/usr/bin/env python3
"""Makes each data/NAME.shn from its text source data/shn/NAME.txt (a Shine text table), and each
data/BlockInfo/NAME.shbd from data/shbd/NAME.txt ("size WIDTH HEIGHT" in cells, then "block X1 Y1 X2 Y2" rectangles),
and data/QuestData.shn from data/quest/QuestData.txt (its comments give the layout).

The source's #columntype gives each column's SHN type: BYTE (1), WORD (2, u16), DWORD (3, u32), QWORD (4), FLOAT (5),
STRING[n] (9, fixed n bytes), PAIR (29, two u32 written A:B), SHORT (13, i16), SBYTE (20), INT (22, i32), STRING (26, 0-terminated).
Tab-separated; ';' starts a comment; #columnname names the columns; each #record line is a row."""
import os, re, struct, sys

TYPES = {"BYTE": (1, 1, "B"), "WORD": (2, 2, "H"), "DWORD": (3, 4, "I"), "QWORD": (4, 8, "Q"), "FLOAT": (5, 4, "f"),
         "PAIR": (29, 8, "II"), "SHORT": (13, 2, "h"), "SBYTE": (20, 1, "b"), "INT": (22, 4, "i"), "STRING": (26, 0, None)}


def column(spec):
    m = re.fullmatch(r"STRING\[(\d+)\]", spec)
    return (9, int(m.group(1)), None) if m else TYPES[spec]


def crypt(data):
    key = len(data) & 0xFF
    for i in range(len(data) - 1, -1, -1):
        data[i] ^= key
        t = ((i & 0x0F) + 0x55) & 0xFF
        t ^= (i * 11) & 0xFF
        t ^= key
        t ^= 0xAA
        key = t


def build(source):
    types, names, rows = [], [], []
    for line in open(source, encoding="utf-8"):
        line = line.split(";", 1)[0].rstrip("\r\n")
        fields = [f.strip() for f in line.split("\t")]
        if fields[0] == "#columntype":
            types = [column(t) for t in fields[1:] if t]
        elif fields[0] == "#columnname":
            names = [n for n in fields[1:] if n]
        elif fields[0] == "#record":
            rows.append(fields[1:1 + len(types)])
    body = bytearray(struct.pack("<4I", 0, len(rows), sum(t[1] for t in types) + 2, len(types)))
    for name, (code, size, _) in zip(names, types):
        body += name.encode()[:47].ljust(48, b"\0") + struct.pack("<2I", code, size)
    for row in rows:
        record = bytearray()
        for value, (code, size, fmt) in zip(row, types):
            if code == 9:
                record += value.encode()[:size].ljust(size, b"\0")
            elif code == 26:
                record += value.encode() + b"\0"
            elif fmt == "II":
                record += struct.pack("<II", *(int(v, 0) for v in value.split(":")))
            elif fmt == "f":
                record += struct.pack("<f", float(value))
            else:
                record += struct.pack("<" + fmt, int(value, 0))
        body += struct.pack("<H", len(record) + 2) + record
    crypt(body)
    return bytes(32) + struct.pack("<i", 36 + len(body)) + bytes(body)


def build_shbd(source):
    width = height = 0
    blocks = []
    for line in open(source, encoding="utf-8"):
        words = line.split(";", 1)[0].split()
        if words and words[0] == "size":
            width, height = int(words[1]), int(words[2])
        elif words and words[0] == "block":
            blocks.append([int(w) for w in words[1:5]])
    row = (width + 7) // 8
    cells = bytearray(row * height)
    for x1, y1, x2, y2 in blocks:
        for y in range(y1, y2 + 1):
            for x in range(x1, x2 + 1):
                cells[y * row + x // 8] |= 1 << (x % 8)
    return struct.pack("<ii", row, height) + bytes(cells)


def rows(source):
    for line in open(source, encoding="utf-8"):
        fields = [f.strip() for f in line.split(";", 1)[0].rstrip("\r\n").split("\t")]
        if fields[0] == "#record":
            yield fields[1:]


def entries(text):
    return [] if text in ("", "-") else [[int(v, 0) for v in entry.split(",")] for entry in text.split("|")]


def build_quests(source):
    records = []
    for row in rows(source):
        start = [int(v, 0) for v in row[:12]]
        data = bytearray(struct.pack("<H4BH BH4B".replace(" ", ""), *start))
        mobs, items, actions, rewards = (entries(t) for t in row[12:16])
        data += struct.pack("<B", len(mobs)) + b"".join(struct.pack("<BHBB", *m) for m in mobs)
        data += struct.pack("<B", len(items)) + b"".join(struct.pack("<BHB", *i) for i in items)
        data += struct.pack("<B", len(actions)) + b"".join(struct.pack("<BIBIHBB", *a) for a in actions)
        data += struct.pack("<B", len(rewards))
        for use, kind, *values in rewards:
            value = {0: "<q", 1: "<q", 4: "<i4x", 2: "<HH4x", 3: "<HHI"}[kind]
            data += struct.pack("<HH", use, kind) + struct.pack(value, *values)
        scripts = [t.replace("|", "\n").encode() for t in row[16:19]]
        data += struct.pack("<3H", *(len(t) for t in scripts)) + b"".join(scripts)
        records.append(struct.pack("<i", len(data) + 4) + data)
    return struct.pack("<HH", 0, len(records)) + b"".join(records)


if __name__ == "__main__":
    top = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "data")
    for name in sorted(os.listdir(os.path.join(top, "shn"))):
        if name.endswith(".txt"):
            with open(os.path.join(top, name[:-4] + ".shn"), "wb") as out:
                out.write(build(os.path.join(top, "shn", name)))
    os.makedirs(os.path.join(top, "BlockInfo"), exist_ok=True)
    for name in sorted(os.listdir(os.path.join(top, "shbd"))):
        if name.endswith(".txt"):
            with open(os.path.join(top, "BlockInfo", name[:-4] + ".shbd"), "wb") as out:
                out.write(build_shbd(os.path.join(top, "shbd", name)))
    with open(os.path.join(top, "QuestData.shn"), "wb") as out:
        out.write(build_quests(os.path.join(top, "quest", "QuestData.txt")))
