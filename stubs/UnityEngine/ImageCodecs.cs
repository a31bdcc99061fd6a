// Support for the Texture2D stand-in: PNG writing and reading, baseline JPEG writing (no Unity counterpart of its own).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    internal static class ImageCodecs
    {
        private static readonly byte[] s_PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static readonly uint[] s_CrcTable = MakeCrcTable();

        private static uint[] MakeCrcTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }

        private static byte ToByte(float f)
        {
            float v = f < 0f ? 0f : (f > 1f ? 1f : f);
            return (byte)Math.Round(v * 255f);
        }

        // ---------------------------------------------------------------- PNG writing

        // pixels run bottom row first (Unity order); PNG rows run top first.
        public static byte[] EncodePng(Color[] pixels, int width, int height, bool alpha)
        {
            int channels = alpha ? 4 : 3;
            int stride = width * channels;
            byte[] raw = new byte[(stride + 1) * height];
            for (int row = 0; row < height; row++)
            {
                int src = (height - 1 - row) * width;
                int dst = row * (stride + 1);
                raw[dst++] = 0; // filter: none
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[src + x];
                    raw[dst++] = ToByte(c.r);
                    raw[dst++] = ToByte(c.g);
                    raw[dst++] = ToByte(c.b);
                    if (alpha)
                    {
                        raw[dst++] = ToByte(c.a);
                    }
                }
            }

            byte[] compressed;
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZLibStream z = new ZLibStream(ms, CompressionLevel.Optimal, true))
                {
                    z.Write(raw, 0, raw.Length);
                }
                compressed = ms.ToArray();
            }

            using (MemoryStream png = new MemoryStream())
            {
                png.Write(s_PngSignature, 0, s_PngSignature.Length);
                byte[] ihdr = new byte[13];
                WriteBigEndian(ihdr, 0, (uint)width);
                WriteBigEndian(ihdr, 4, (uint)height);
                ihdr[8] = 8;
                ihdr[9] = (byte)(alpha ? 6 : 2);
                ihdr[10] = 0;
                ihdr[11] = 0;
                ihdr[12] = 0;
                WriteChunk(png, "IHDR", ihdr);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", Array.Empty<byte>());
                return png.ToArray();
            }
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] header = new byte[8];
            WriteBigEndian(header, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++)
            {
                header[4 + i] = (byte)type[i];
            }
            s.Write(header, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFFu;
            for (int i = 4; i < 8; i++)
            {
                crc = s_CrcTable[(crc ^ header[i]) & 0xFF] ^ (crc >> 8);
            }
            foreach (byte b in data)
            {
                crc = s_CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            byte[] tail = new byte[4];
            WriteBigEndian(tail, 0, crc ^ 0xFFFFFFFFu);
            s.Write(tail, 0, 4);
        }

        // ---------------------------------------------------------------- PNG reading

        // Reads any standard PNG (all colour types and bit depths, palettes, tRNS, Adam7). Pixels come out bottom row first.
        public static bool TryDecodePng(byte[] data, out Color[] pixels, out int width, out int height)
        {
            pixels = null;
            width = 0;
            height = 0;
            try
            {
                // Only PNG data is read here, while Unity's ImageConversion.LoadImage also takes
                // JPG data.
                return DecodePng(data, out pixels, out width, out height);
            }
            catch (Exception e) when (e is InvalidDataException || e is IndexOutOfRangeException || e is ArgumentException || e is EndOfStreamException)
            {
                return false;
            }
        }

        private static uint ReadBigEndian(byte[] b, int o)
        {
            return ((uint)b[o] << 24) | ((uint)b[o + 1] << 16) | ((uint)b[o + 2] << 8) | b[o + 3];
        }

        private static bool DecodePng(byte[] data, out Color[] pixels, out int width, out int height)
        {
            pixels = null;
            width = 0;
            height = 0;
            if (data == null || data.Length < 8)
            {
                return false;
            }
            for (int i = 0; i < 8; i++)
            {
                if (data[i] != s_PngSignature[i])
                {
                    return false;
                }
            }

            int bitDepth = 0, colorType = 0, interlace = 0;
            byte[] palette = null;
            byte[] paletteAlpha = null;
            int[] transparentKey = null;
            MemoryStream idat = new MemoryStream();
            int pos = 8;
            while (pos + 8 <= data.Length)
            {
                int length = (int)ReadBigEndian(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                int start = pos + 8;
                if (length < 0 || start + length > data.Length)
                {
                    return false;
                }
                switch (type)
                {
                    case "IHDR":
                        width = (int)ReadBigEndian(data, start);
                        height = (int)ReadBigEndian(data, start + 4);
                        bitDepth = data[start + 8];
                        colorType = data[start + 9];
                        interlace = data[start + 12];
                        break;
                    case "PLTE":
                        palette = new byte[length];
                        Array.Copy(data, start, palette, 0, length);
                        break;
                    case "tRNS":
                        if (colorType == 3)
                        {
                            paletteAlpha = new byte[length];
                            Array.Copy(data, start, paletteAlpha, 0, length);
                        }
                        else if (colorType == 0 && length >= 2)
                        {
                            transparentKey = new[] { (data[start] << 8) | data[start + 1] };
                        }
                        else if (colorType == 2 && length >= 6)
                        {
                            transparentKey = new[]
                            {
                                (data[start] << 8) | data[start + 1],
                                (data[start + 2] << 8) | data[start + 3],
                                (data[start + 4] << 8) | data[start + 5]
                            };
                        }
                        break;
                    case "IDAT":
                        idat.Write(data, start, length);
                        break;
                }
                pos = start + length + 4;
                if (type == "IEND")
                {
                    break;
                }
            }
            if (width <= 0 || height <= 0)
            {
                return false;
            }

            int channels;
            switch (colorType)
            {
                case 0: channels = 1; break;
                case 2: channels = 3; break;
                case 3: channels = 1; break;
                case 4: channels = 2; break;
                case 6: channels = 4; break;
                default: return false;
            }
            if (colorType == 3 && palette == null)
            {
                return false;
            }

            byte[] raw;
            idat.Position = 0;
            using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
            using (MemoryStream outStream = new MemoryStream())
            {
                z.CopyTo(outStream);
                raw = outStream.ToArray();
            }

            int bitsPerPixel = channels * bitDepth;
            int bytesPerPixel = Math.Max(1, bitsPerPixel / 8);
            Color[] result = new Color[width * height];
            int offset = 0;

            if (interlace == 0)
            {
                DecodePass(raw, ref offset, width, height, bitsPerPixel, bytesPerPixel, result,
                    0, 0, 1, 1, width, colorType, bitDepth, palette, paletteAlpha, transparentKey, height);
            }
            else
            {
                int[] startX = { 0, 4, 0, 2, 0, 1, 0 };
                int[] startY = { 0, 0, 4, 0, 2, 0, 1 };
                int[] stepX = { 8, 8, 4, 4, 2, 2, 1 };
                int[] stepY = { 8, 8, 8, 4, 4, 2, 2 };
                for (int pass = 0; pass < 7; pass++)
                {
                    int passW = (width - startX[pass] + stepX[pass] - 1) / stepX[pass];
                    int passH = (height - startY[pass] + stepY[pass] - 1) / stepY[pass];
                    if (passW <= 0 || passH <= 0)
                    {
                        continue;
                    }
                    DecodePass(raw, ref offset, passW, passH, bitsPerPixel, bytesPerPixel, result,
                        startX[pass], startY[pass], stepX[pass], stepY[pass], width, colorType, bitDepth, palette, paletteAlpha, transparentKey, height);
                }
            }

            pixels = result;
            return true;
        }

        private static void DecodePass(byte[] raw, ref int offset, int passW, int passH, int bitsPerPixel, int bytesPerPixel,
            Color[] result, int x0, int y0, int dx, int dy, int width, int colorType, int bitDepth,
            byte[] palette, byte[] paletteAlpha, int[] transparentKey, int height)
        {
            int stride = (passW * bitsPerPixel + 7) / 8;
            byte[] prev = new byte[stride];
            byte[] line = new byte[stride];
            for (int row = 0; row < passH; row++)
            {
                int filter = raw[offset++];
                Array.Copy(raw, offset, line, 0, stride);
                offset += stride;
                Unfilter(filter, line, prev, bytesPerPixel);

                int imageY = y0 + row * dy;
                int destRow = height - 1 - imageY;
                for (int col = 0; col < passW; col++)
                {
                    int imageX = x0 + col * dx;
                    result[destRow * width + imageX] = ReadPixel(line, col, colorType, bitDepth, palette, paletteAlpha, transparentKey);
                }

                byte[] swap = prev;
                prev = line;
                line = swap;
            }
        }

        private static void Unfilter(int filter, byte[] line, byte[] prev, int bpp)
        {
            switch (filter)
            {
                case 0:
                    break;
                case 1:
                    for (int i = bpp; i < line.Length; i++)
                    {
                        line[i] = (byte)(line[i] + line[i - bpp]);
                    }
                    break;
                case 2:
                    for (int i = 0; i < line.Length; i++)
                    {
                        line[i] = (byte)(line[i] + prev[i]);
                    }
                    break;
                case 3:
                    for (int i = 0; i < line.Length; i++)
                    {
                        int left = i >= bpp ? line[i - bpp] : 0;
                        line[i] = (byte)(line[i] + ((left + prev[i]) >> 1));
                    }
                    break;
                case 4:
                    for (int i = 0; i < line.Length; i++)
                    {
                        int a = i >= bpp ? line[i - bpp] : 0;
                        int b = prev[i];
                        int c = i >= bpp ? prev[i - bpp] : 0;
                        int p = a + b - c;
                        int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                        int pred = pa <= pb && pa <= pc ? a : (pb <= pc ? b : c);
                        line[i] = (byte)(line[i] + pred);
                    }
                    break;
                default:
                    throw new InvalidDataException("PNG: unknown filter " + filter);
            }
        }

        private static int Sample(byte[] line, int index, int bitDepth)
        {
            switch (bitDepth)
            {
                case 16:
                    return (line[index * 2] << 8) | line[index * 2 + 1];
                case 8:
                    return line[index];
                default:
                {
                    int bit = index * bitDepth;
                    int shift = 8 - bitDepth - (bit & 7);
                    return (line[bit >> 3] >> shift) & ((1 << bitDepth) - 1);
                }
            }
        }

        private static Color ReadPixel(byte[] line, int col, int colorType, int bitDepth, byte[] palette, byte[] paletteAlpha, int[] transparentKey)
        {
            float max = (1 << bitDepth) - 1;
            switch (colorType)
            {
                case 0:
                {
                    int g = Sample(line, col, bitDepth);
                    float v = g / max;
                    float a = transparentKey != null && transparentKey[0] == g ? 0f : 1f;
                    return new Color(v, v, v, a);
                }
                case 2:
                {
                    int r = Sample(line, col * 3, bitDepth), g = Sample(line, col * 3 + 1, bitDepth), b = Sample(line, col * 3 + 2, bitDepth);
                    float a = transparentKey != null && transparentKey[0] == r && transparentKey[1] == g && transparentKey[2] == b ? 0f : 1f;
                    return new Color(r / max, g / max, b / max, a);
                }
                case 3:
                {
                    int i = Sample(line, col, bitDepth);
                    if (i * 3 + 2 >= palette.Length)
                    {
                        return new Color(0f, 0f, 0f, 0f);
                    }
                    float a = paletteAlpha != null && i < paletteAlpha.Length ? paletteAlpha[i] / 255f : 1f;
                    return new Color(palette[i * 3] / 255f, palette[i * 3 + 1] / 255f, palette[i * 3 + 2] / 255f, a);
                }
                case 4:
                {
                    float v = Sample(line, col * 2, bitDepth) / max;
                    return new Color(v, v, v, Sample(line, col * 2 + 1, bitDepth) / max);
                }
                default:
                    return new Color(
                        Sample(line, col * 4, bitDepth) / max,
                        Sample(line, col * 4 + 1, bitDepth) / max,
                        Sample(line, col * 4 + 2, bitDepth) / max,
                        Sample(line, col * 4 + 3, bitDepth) / max);
            }
        }

        // ---------------------------------------------------------------- JPEG writing (baseline, 4:4:4, standard tables)

        private static readonly int[] s_Zigzag =
        {
            0, 1, 8, 16, 9, 2, 3, 10, 17, 24, 32, 25, 18, 11, 4, 5, 12, 19, 26, 33, 40, 48, 41, 34, 27, 20, 13, 6, 7, 14, 21,
            28, 35, 42, 49, 56, 57, 50, 43, 36, 29, 22, 15, 23, 30, 37, 44, 51, 58, 59, 52, 45, 38, 31, 39, 46, 53, 60, 61,
            54, 47, 55, 62, 63
        };

        private static readonly int[] s_LumQuant =
        {
            16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55, 14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
            18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92, 49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99
        };

        private static readonly int[] s_ChromQuant =
        {
            17, 18, 24, 47, 99, 99, 99, 99, 18, 21, 26, 66, 99, 99, 99, 99, 24, 26, 56, 99, 99, 99, 99, 99, 47, 66, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99
        };

        private static readonly byte[] s_DcLumBits = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
        private static readonly byte[] s_DcLumVals = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        private static readonly byte[] s_DcChromBits = { 0, 3, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0 };
        private static readonly byte[] s_DcChromVals = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        private static readonly byte[] s_AcLumBits = { 0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 0x7d };
        private static readonly byte[] s_AcLumVals =
        {
            0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12, 0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07, 0x22, 0x71, 0x14, 0x32, 0x81, 0x91, 0xa1, 0x08,
            0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0, 0x24, 0x33, 0x62, 0x72, 0x82, 0x09, 0x0a, 0x16, 0x17, 0x18, 0x19, 0x1a, 0x25, 0x26, 0x27, 0x28,
            0x29, 0x2a, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59,
            0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89,
            0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6,
            0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda, 0xe1, 0xe2,
            0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf1, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa
        };
        private static readonly byte[] s_AcChromBits = { 0, 2, 1, 2, 4, 4, 3, 4, 7, 5, 4, 4, 0, 1, 2, 0x77 };
        private static readonly byte[] s_AcChromVals =
        {
            0x00, 0x01, 0x02, 0x03, 0x11, 0x04, 0x05, 0x21, 0x31, 0x06, 0x12, 0x41, 0x51, 0x07, 0x61, 0x71, 0x13, 0x22, 0x32, 0x81, 0x08, 0x14, 0x42, 0x91,
            0xa1, 0xb1, 0xc1, 0x09, 0x23, 0x33, 0x52, 0xf0, 0x15, 0x62, 0x72, 0xd1, 0x0a, 0x16, 0x24, 0x34, 0xe1, 0x25, 0xf1, 0x17, 0x18, 0x19, 0x1a, 0x26,
            0x27, 0x28, 0x29, 0x2a, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58,
            0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x82, 0x83, 0x84, 0x85, 0x86, 0x87,
            0x88, 0x89, 0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4,
            0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda,
            0xe2, 0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa
        };

        private sealed class HuffmanTable
        {
            public readonly int[] Codes = new int[256];
            public readonly int[] Lengths = new int[256];

            public HuffmanTable(byte[] bits, byte[] values)
            {
                int code = 0, k = 0;
                for (int length = 1; length <= 16; length++)
                {
                    for (int i = 0; i < bits[length - 1]; i++)
                    {
                        Codes[values[k]] = code;
                        Lengths[values[k]] = length;
                        k++;
                        code++;
                    }
                    code <<= 1;
                }
            }
        }

        private sealed class BitWriter
        {
            private readonly MemoryStream m_Out;
            private int m_Buffer;
            private int m_Count;

            public BitWriter(MemoryStream output)
            {
                m_Out = output;
            }

            public void Write(int bits, int length)
            {
                for (int i = length - 1; i >= 0; i--)
                {
                    m_Buffer = (m_Buffer << 1) | ((bits >> i) & 1);
                    m_Count++;
                    if (m_Count == 8)
                    {
                        EmitByte();
                    }
                }
            }

            private void EmitByte()
            {
                m_Out.WriteByte((byte)m_Buffer);
                if (m_Buffer == 0xFF)
                {
                    m_Out.WriteByte(0); // byte stuffing
                }
                m_Buffer = 0;
                m_Count = 0;
            }

            public void Flush()
            {
                while (m_Count != 0)
                {
                    Write(1, 1);
                }
            }
        }

        // pixels run bottom row first (Unity order); JPEG rows run top first. Alpha is dropped.
        public static byte[] EncodeJpeg(Color[] pixels, int width, int height, int quality)
        {
            quality = Math.Max(1, Math.Min(100, quality));
            int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
            int[] lumQ = new int[64], chromQ = new int[64];
            for (int i = 0; i < 64; i++)
            {
                lumQ[i] = Math.Max(1, Math.Min(255, (s_LumQuant[i] * scale + 50) / 100));
                chromQ[i] = Math.Max(1, Math.Min(255, (s_ChromQuant[i] * scale + 50) / 100));
            }

            MemoryStream o = new MemoryStream();
            o.WriteByte(0xFF); o.WriteByte(0xD8); // SOI
            // APP0 JFIF
            WriteSegment(o, 0xE0, new byte[] { (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 });
            // DQT: two tables in zigzag order
            byte[] dqt = new byte[130];
            dqt[0] = 0;
            dqt[65] = 1;
            for (int i = 0; i < 64; i++)
            {
                dqt[1 + i] = (byte)lumQ[s_Zigzag[i]];
                dqt[66 + i] = (byte)chromQ[s_Zigzag[i]];
            }
            WriteSegment(o, 0xDB, dqt);
            // SOF0: 8-bit, three components, no subsampling
            WriteSegment(o, 0xC0, new byte[]
            {
                8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3,
                1, 0x11, 0, 2, 0x11, 1, 3, 0x11, 1
            });
            // DHT
            using (MemoryStream dht = new MemoryStream())
            {
                WriteHuffman(dht, 0x00, s_DcLumBits, s_DcLumVals);
                WriteHuffman(dht, 0x10, s_AcLumBits, s_AcLumVals);
                WriteHuffman(dht, 0x01, s_DcChromBits, s_DcChromVals);
                WriteHuffman(dht, 0x11, s_AcChromBits, s_AcChromVals);
                WriteSegment(o, 0xC4, dht.ToArray());
            }
            // SOS
            WriteSegment(o, 0xDA, new byte[] { 3, 1, 0x00, 2, 0x11, 3, 0x11, 0, 63, 0 });

            HuffmanTable dcLum = new HuffmanTable(s_DcLumBits, s_DcLumVals);
            HuffmanTable acLum = new HuffmanTable(s_AcLumBits, s_AcLumVals);
            HuffmanTable dcChrom = new HuffmanTable(s_DcChromBits, s_DcChromVals);
            HuffmanTable acChrom = new HuffmanTable(s_AcChromBits, s_AcChromVals);
            BitWriter bw = new BitWriter(o);
            int prevY = 0, prevCb = 0, prevCr = 0;
            float[] yb = new float[64], cbb = new float[64], crb = new float[64];
            for (int by = 0; by < height; by += 8)
            {
                for (int bx = 0; bx < width; bx += 8)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        int imageY = Math.Min(by + j, height - 1);
                        int srcRow = height - 1 - imageY;
                        for (int i = 0; i < 8; i++)
                        {
                            int imageX = Math.Min(bx + i, width - 1);
                            Color c = pixels[srcRow * width + imageX];
                            float r = ToByte(c.r), g = ToByte(c.g), b = ToByte(c.b);
                            yb[j * 8 + i] = 0.299f * r + 0.587f * g + 0.114f * b - 128f;
                            cbb[j * 8 + i] = -0.168736f * r - 0.331264f * g + 0.5f * b;
                            crb[j * 8 + i] = 0.5f * r - 0.418688f * g - 0.081312f * b;
                        }
                    }
                    prevY = EncodeBlock(bw, yb, lumQ, prevY, dcLum, acLum);
                    prevCb = EncodeBlock(bw, cbb, chromQ, prevCb, dcChrom, acChrom);
                    prevCr = EncodeBlock(bw, crb, chromQ, prevCr, dcChrom, acChrom);
                }
            }
            bw.Flush();
            o.WriteByte(0xFF); o.WriteByte(0xD9); // EOI
            return o.ToArray();
        }

        private static void WriteSegment(Stream s, int marker, byte[] payload)
        {
            s.WriteByte(0xFF);
            s.WriteByte((byte)marker);
            int length = payload.Length + 2;
            s.WriteByte((byte)(length >> 8));
            s.WriteByte((byte)length);
            s.Write(payload, 0, payload.Length);
        }

        private static void WriteHuffman(Stream s, int classAndId, byte[] bits, byte[] values)
        {
            s.WriteByte((byte)classAndId);
            s.Write(bits, 0, 16);
            s.Write(values, 0, values.Length);
        }

        private static readonly double InvSqrt2 = 1.0 / Math.Sqrt(2.0);
        private static readonly double[] s_Cos = MakeCosTable();

        // s_Cos[x * 8 + u] = cos((2x + 1) u pi / 16)
        private static double[] MakeCosTable()
        {
            double[] table = new double[64];
            for (int x = 0; x < 8; x++)
            {
                for (int u = 0; u < 8; u++)
                {
                    table[x * 8 + u] = Math.Cos((2 * x + 1) * u * Math.PI / 16);
                }
            }
            return table;
        }

        private static int EncodeBlock(BitWriter bw, float[] block, int[] quant, int prevDc, HuffmanTable dc, HuffmanTable ac)
        {
            // Separable 8x8 DCT-II: rows first, then columns.
            double[] temp = new double[64];
            for (int y = 0; y < 8; y++)
            {
                for (int u = 0; u < 8; u++)
                {
                    double sum = 0;
                    for (int x = 0; x < 8; x++)
                    {
                        sum += block[y * 8 + x] * s_Cos[x * 8 + u];
                    }
                    temp[y * 8 + u] = sum * (u == 0 ? InvSqrt2 : 1.0);
                }
            }
            int[] coefficients = new int[64];
            for (int u = 0; u < 8; u++)
            {
                for (int v = 0; v < 8; v++)
                {
                    double sum = 0;
                    for (int y = 0; y < 8; y++)
                    {
                        sum += temp[y * 8 + u] * s_Cos[y * 8 + v];
                    }
                    double value = 0.25 * (v == 0 ? InvSqrt2 : 1.0) * sum;
                    coefficients[v * 8 + u] = (int)Math.Round(value / quant[v * 8 + u]);
                }
            }

            int dcValue = coefficients[0];
            int diff = dcValue - prevDc;
            int size = BitSize(diff);
            bw.Write(dc.Codes[size], dc.Lengths[size]);
            if (size > 0)
            {
                bw.Write(diff < 0 ? diff + (1 << size) - 1 : diff, size);
            }

            int zeroRun = 0;
            for (int k = 1; k < 64; k++)
            {
                int coefficient = coefficients[s_Zigzag[k]];
                if (coefficient == 0)
                {
                    zeroRun++;
                    continue;
                }
                while (zeroRun > 15)
                {
                    bw.Write(ac.Codes[0xF0], ac.Lengths[0xF0]);
                    zeroRun -= 16;
                }
                int s = BitSize(coefficient);
                int symbol = (zeroRun << 4) | s;
                bw.Write(ac.Codes[symbol], ac.Lengths[symbol]);
                bw.Write(coefficient < 0 ? coefficient + (1 << s) - 1 : coefficient, s);
                zeroRun = 0;
            }
            if (zeroRun > 0)
            {
                bw.Write(ac.Codes[0x00], ac.Lengths[0x00]);
            }
            return dcValue;
        }

        private static int BitSize(int value)
        {
            int v = Math.Abs(value);
            int bits = 0;
            while (v > 0)
            {
                bits++;
                v >>= 1;
            }
            return bits;
        }
    }
}
