#!/usr/bin/env python3
"""Writes the content that mgcb can't build here, from the sources beside this file:
the model effect (Effects/NormalMap.vert, .frag), the placeholder models (Models.txt), the
XACT banks (Cues.txt), the particle settings (ParticleEffects.txt) and the avatar clips
(AvatarAnimations.txt). Usage: generate.py OUTPUT_CONTENT_FOLDER"""
import math, os, struct, sys, zlib

HERE = os.path.dirname(os.path.abspath(__file__))
OUT = sys.argv[1]
NS = "Microsoft.Xna.Framework.Content."


def uint7(n):
    out = b""
    while n >= 0x80:
        out += bytes([n & 0x7F | 0x80])
        n >>= 7
    return out + bytes([n])


def xstr(s):
    data = s.encode("utf-8")
    return uint7(len(data)) + data


def f32(*values):
    return struct.pack("<%df" % len(values), *values)


def i32(*values):
    return struct.pack("<%di" % len(values), *values)


def write(name, data):
    path = os.path.join(OUT, name)
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, "wb") as f:
        f.write(data)


def xnb(readers, root, shared=()):
    """root and each shared resource are (1-based reader index, data)."""
    body = uint7(len(readers)) + b"".join(xstr(r) + i32(0) for r in readers)
    body += uint7(len(shared)) + uint7(root[0]) + root[1]
    body += b"".join(uint7(index) + data for index, data in shared)
    return b"XNBd" + bytes([5, 0]) + struct.pack("<I", 10 + len(body)) + body


def lines(name):
    with open(os.path.join(HERE, name)) as f:
        for line in f:
            line = line.split("#")[0].strip()
            if line:
                yield line.split()


# ---- Effect: MGFX version 10 for OpenGL --------------------------------------------------
# (name, class 0 scalar 1 vector 2 matrix 3 object, type 3 Single 7 Texture2D, rows, columns)
PARAMETERS = [("World", 2, 3, 4, 4), ("View", 2, 3, 4, 4), ("Projection", 2, 3, 4, 4),
              ("LightPosition", 1, 3, 1, 3), ("LightColor", 1, 3, 1, 4), ("AmbientLightColor", 1, 3, 1, 4),
              ("Shininess", 0, 3, 1, 1), ("SpecularPower", 0, 3, 1, 1), ("OutAlpha", 0, 3, 1, 1),
              ("Texture", 3, 7, 0, 0)]


def effect():
    src = [open(os.path.join(HERE, "Effects", "NormalMap." + s)).read().encode() for s in ("vert", "frag")]
    body = b""
    # One constant buffer for both stages: a 16-byte slot per value, four for a matrix.
    slots, offset = [], 0
    for index, (name, cls, typ, rows, cols) in enumerate(PARAMETERS[:-1]):
        slots.append(i32(index) + struct.pack("<H", offset))
        offset += 64 if cls == 2 else 16
    body += i32(1) + xstr("NormalMap") + struct.pack("<h", offset) + i32(len(slots)) + b"".join(slots)
    attributes = [("vs_v0", 0), ("vs_v1", 3), ("vs_v2", 2)]  # Position, Normal, TextureCoordinate
    body += i32(2)
    body += b"\x01" + i32(len(src[0])) + src[0] + b"\x00" + b"\x01\x00"
    body += bytes([len(attributes)]) + b"".join(xstr(n) + bytes([u, 0]) + struct.pack("<h", k) for k, (n, u) in enumerate(attributes))
    body += b"\x00" + i32(len(src[1])) + src[1]
    body += b"\x01" + bytes([0, 0, 0, 0]) + xstr("Texture") + bytes([len(PARAMETERS) - 1]) + b"\x01\x00" + b"\x00"
    body += i32(len(PARAMETERS))
    for name, cls, typ, rows, cols in PARAMETERS:
        body += bytes([cls, typ]) + xstr(name) + xstr("") + i32(0) + bytes([rows, cols]) + i32(0, 0)
        if typ == 3:
            body += f32(*([0.0] * (rows * cols)))
    body += i32(1) + xstr("Main") + i32(0, 1) + xstr("P0") + i32(0, 0, 1) + b"\x00\x00\x00"
    mgfx = b"MGFX" + bytes([10, 0]) + struct.pack("<I", zlib.crc32(body)) + body + b"MGFX"
    write("Effects/NormalMap.xnb", xnb([NS + "EffectReader, MonoGame.Framework"], (1, i32(len(mgfx)) + mgfx)))


# ---- Models: one box per mesh, one flat colour each --------------------------------------
# Each face as (normal, u, v) with u x v = normal, so the quad -u+v, u+v, u-v, -u-v is
# clockwise seen from outside.
FACES = [((1, 0, 0), (0, 0, -1), (0, 1, 0)), ((-1, 0, 0), (0, 0, 1), (0, 1, 0)),
         ((0, 1, 0), (1, 0, 0), (0, 0, -1)), ((0, -1, 0), (1, 0, 0), (0, 0, 1)),
         ((0, 0, 1), (1, 0, 0), (0, 1, 0)), ((0, 0, -1), (-1, 0, 0), (0, 1, 0))]


def box(lo, hi, inside):
    centre = [(a + b) / 2 for a, b in zip(lo, hi)]
    half = [(b - a) / 2 for a, b in zip(lo, hi)]
    vertices, indices = b"", []
    for normal, u, v in FACES:
        base = len(indices) // 6 * 4
        for (su, sv), uv in zip(((-1, 1), (1, 1), (1, -1), (-1, -1)), ((0, 0), (1, 0), (1, 1), (0, 1))):
            p = [centre[k] + half[k] * (normal[k] + su * u[k] + sv * v[k]) for k in range(3)]
            n = [-c if inside else c for c in normal]
            vertices += f32(*p, *n, *uv)
        quad = [0, 1, 2, 0, 2, 3] if not inside else [0, 2, 1, 0, 3, 2]
        indices += [base + k for k in quad]
    return vertices, indices


def vertex_buffer(vertices):
    elements = [(0, 2, 0), (12, 2, 3), (24, 1, 2)]  # Position, Normal, TextureCoordinate
    return (i32(32, len(elements)) + b"".join(i32(o, f, u, 0) for o, f, u in elements)
            + i32(len(vertices) // 32) + vertices)


def model(name, kind, flip, meshes):
    readers = [NS + r for r in ("ModelReader", "StringReader", "VertexBufferReader",
                                "VertexDeclarationReader", "IndexBufferReader")]
    if kind == "normalmap":
        readers += [NS + "EffectMaterialReader",
                    NS + "DictionaryReader`2[[System.String, mscorlib],[System.Object, mscorlib]]",
                    NS + "Texture2DReader"]
    else:
        readers += [NS + "BasicEffectReader"]
    string = lambda s: uint7(2) + xstr(s)
    # Bone 0 holds every mesh; train wagons turn half a circle about Y, so their boxes'
    # Min.Z comes out at the front, as the train's spacing expects.
    bone = f32(-1, 0, 0, 0, 0, 1, 0, 0, 0, 0, -1, 0, 0, 0, 0, 1) if flip else f32(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1)
    root = struct.pack("<I", 1) + string(name) + bone + b"\x00" + struct.pack("<I", 0)
    root += struct.pack("<I", len(meshes))
    shared = []
    for mesh_name, colour, lo, hi, radius in meshes:
        vertices, indices = box(lo, hi, kind == "inside")
        centre = [(a + b) / 2 for a, b in zip(lo, hi)]
        if radius is None:
            radius = math.dist(lo, hi) / 2
        shared.append((3, vertex_buffer(vertices)))
        shared.append((5, b"\x01" + i32(len(indices) * 2) + struct.pack("<%dH" % len(indices), *indices)))
        rgb = [c / 255 for c in colour]
        if kind == "normalmap":
            texture = i32(0, 1, 1, 1, 4) + bytes(colour + [255])
            material = uint7(7) + i32(1) + string("Texture") + uint7(8) + texture
            shared.append((6, xstr("../Effects/NormalMap") + material))
        else:
            shared.append((6, xstr("") + f32(*rgb) + f32(0, 0, 0) + f32(0, 0, 0) + f32(16, 1) + b"\x00"))
        n = len(shared)
        root += string(mesh_name) + b"\x01" + f32(*centre, radius) + uint7(0) + i32(1)
        root += i32(0, len(vertices) // 32, 0, len(indices) // 3) + uint7(0) + uint7(n - 2) + uint7(n - 1) + uint7(n)
    root += b"\x01" + uint7(0)
    write("Models/%s.xnb" % name, xnb(readers, (1, root), shared))


def models():
    current = None
    for words in lines("Models.txt"):
        if words[0] == "model":
            if current:
                model(*current)
            current = (words[1], words[2], "flipz" in words[3:], [])
        else:
            numbers = [float(w) for w in words[4:]]
            current[3].append((words[0], [int(w) for w in words[1:4]], numbers[0:3], numbers[3:6],
                               numbers[6] if len(numbers) > 6 else None))
    model(*current)


# ---- XACT banks: a tone per cue ----------------------------------------------------------
RATE = 22050
CATEGORIES = ["Global", "Default", "Music"]


def audio():
    cues = [(w[0], w[1], float(w[2]), int(w[3]), " ".join(w[4:])) for w in lines("Cues.txt")]
    waves = []
    for category, mode, pitch, ms, name in cues:
        count = RATE * ms // 1000
        # Quiet, with a short fade at both ends so that it starts and stops without a click.
        amplitude = 2500 if category == "Music" else 4000
        waves.append(b"".join(struct.pack("<h", int(amplitude * min(1, i / 200, (count - i) / 200)
                                               * math.sin(2 * math.pi * pitch * i / RATE))) for i in range(count)))

    # Global settings: the categories only.
    names = b"".join(c.encode() + b"\x00" for c in CATEGORIES)
    cats = b"".join(bytes([255]) + struct.pack("<HHBHBB", 0, 0, 0, 0xFFFF, 180, 1) for _ in CATEGORIES)
    header = b"XGSF" + struct.pack("<HHHIIB", 45, 42, 0, 0, 0, 3) + struct.pack("<HHHHHHH", len(CATEGORIES), 0, 0, 0, 0, 0, 0)
    cat_offset = 77
    header += struct.pack("<IIIIIIIIIII", cat_offset, 0, 0, 0, 0, 0, cat_offset + len(cats), 0, 0, 0, 0)
    write("Audio/AvatarEscape.xgs", header + cats + names)

    # Wave bank: 16-bit mono PCM entries.
    bank_name = b"Wave Bank"
    align = 4
    entries, data = b"", b""
    for wave in waves:
        samples = len(wave) // 2
        fmt = 0 | (1 << 2) | (RATE << 5) | (2 << 23) | (1 << 31)
        entries += struct.pack("<IIIIII", samples << 4, fmt, len(data), len(wave), 0, samples)
        data += wave + b"\x00" * (-len(wave) % align)
    bank = i32(0, len(waves)) + bank_name.ljust(64, b"\x00") + i32(24, 64, align)
    head = 4 + 4 + 4 + 5 * 8
    meta = head + len(bank)
    wave_offset = meta + len(entries)
    segments = i32(head, len(bank), meta, len(entries), wave_offset, 0, 0, 0, wave_offset, len(data))
    write("Audio/Wave Bank.xwb", b"WBND" + i32(46, 44) + segments + bank + entries + data)

    # Sound bank: a simple cue per name; looping cues play a complex sound whose one event
    # loops for ever.
    cue_names = b"".join(c[4].encode() + b"\x00" for c in cues)
    names_offset = 74 + 64
    cues_offset = names_offset + len(cue_names)
    sounds_offset = cues_offset + 5 * len(cues)
    sounds, table = b"", b""
    for track, (category, mode, pitch, ms, name) in enumerate(cues):
        offset = sounds_offset + len(sounds)
        table += b"\x00" + struct.pack("<I", offset)
        common = struct.pack("<HBhBH", CATEGORIES.index(category), 180, 0, 0, 0)
        if mode == "loop":
            events = offset + 9 + 1 + 9
            sounds += b"\x01" + common + b"\x01" + struct.pack("<BIHH", 180, events, 0, 0)
            sounds += b"\x01" + struct.pack("<IHBBHBBHH", 1, 0, 0, 0, track, 0, 255, 0, 0)
        else:
            sounds += b"\x00" + common + struct.pack("<HB", track, 0)
    header = b"SDBK" + struct.pack("<HHHIIB", 45, 43, 0, 0, 0, 3)
    header += struct.pack("<HHHHBHHH", len(cues), 0, 0, len(cues), 1, len(cues), len(cue_names), 0)
    header += struct.pack("<IIIIIIIIII", cues_offset, 0, names_offset, 0, 0, 0, 74, 0, 0, sounds_offset)
    write("Audio/Sound Bank.xsb", header + bank_name.ljust(64, b"\x00") + cue_names + table + sounds)


# ---- Particle settings and avatar clips, read by the stubs assembly's readers -------------
def particles():
    reader = ["Particle3DSample.ParticleSettingsReader, Stubs"]
    for w in lines("ParticleEffects.txt"):
        n = [float(x) for x in w[3:]]
        data = xstr(w[1]) + i32(int(w[2])) + f32(*n[0:10]) + bytes(int(x) for x in n[10:18]) + f32(*n[18:22]) + bytes([int(n[22])])
        write("ParticleEffects/%s.xnb" % w[0], xnb(reader, (1, data)))


def animations():
    reader = ["CustomAvatarAnimation.CustomAvatarAnimationDataReader, Stubs"]
    clips = {}
    for w in lines("AvatarAnimations.txt"):
        if w[0] == "clip":
            clips[w[1]] = (int(w[2]), [], [])
        elif w[0] == "key":
            bone, ms, pitch, yaw, roll = int(w[2]), int(w[3]), *[math.radians(float(x)) for x in w[4:7]]
            # Rotation about X (pitch), then Y (yaw), then Z (roll), as row-vector matrices.
            cx, sx, cy, sy, cz, sz = math.cos(pitch), math.sin(pitch), math.cos(yaw), math.sin(yaw), math.cos(roll), math.sin(roll)
            rx = [[1, 0, 0], [0, cx, sx], [0, -sx, cx]]
            ry = [[cy, 0, -sy], [0, 1, 0], [sy, 0, cy]]
            rz = [[cz, sz, 0], [-sz, cz, 0], [0, 0, 1]]
            mul = lambda a, b: [[sum(a[i][k] * b[k][j] for k in range(3)) for j in range(3)] for i in range(3)]
            m = mul(mul(rx, ry), rz)
            matrix = [*m[0], 0, *m[1], 0, *m[2], 0, 0, 0, 0, 1]
            clips[w[1]][1].append(i32(bone) + struct.pack("<q", ms * 10000) + f32(*matrix))
        elif w[0] == "expression":
            clips[w[1]][2].append(struct.pack("<q", int(w[2]) * 10000) + bytes(int(x) for x in w[3:6]))
    for name, (ms, keys, expressions) in clips.items():
        data = xstr(name) + struct.pack("<q", ms * 10000) + i32(len(keys)) + b"".join(keys) + i32(len(expressions)) + b"".join(expressions)
        write("AvatarAnimations/%s.xnb" % name, xnb(reader, (1, data)))


effect()
models()
audio()
particles()
animations()
