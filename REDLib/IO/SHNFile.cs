/*
 * Loads a binary table file into this DataTable, named after the file. Load skips a 32-byte head,
 * reads a total size and runs Crypt over the rest to undo its XOR. It then reads a header, the
 * column definitions (name, type code, width) and the records. GetColumnType picks each column's
 * CLR type from its code while the columns are built, and the per-record switch reads the matching
 * width, so the two switches must stay in step. ReadFixedString reads both the column names and
 * the fixed-width text fields.
 */
using System;
using System.Data;
using System.IO;
using System.Text;

namespace REDLib.IO
{
    /// <summary>A Shine .shn data file, decrypted and read into a DataTable with its columns' types.</summary>
    public class SHNFile : DataTable
    {
        /// <summary>
        /// Bytes before the size field; Load neither decrypts nor reads them.
        /// </summary>
        private const int CryptHeaderLength = 32;

        public SHNFile(string path)
        {
            TableName = Path.GetFileNameWithoutExtension(path);
            Load(File.ReadAllBytes(path));
        }

        /// <summary>Decrypts (or encrypts) a body in place; the key stream depends only on its length.</summary>
        public static void Crypt(byte[] data, int offset, int length)
        {
            // Walks the body from its last byte to its first; the key starts as the low byte of
            // length (300 gives 44), and each step rebuilds it from the index and the key just
            // used.
            byte key = (byte)length;
            for (int i = length - 1; i >= 0; i--)
            {
                data[offset + i] ^= key;
                byte t = (byte)(i & 0x0F);
                t = (byte)(t + 0x55);
                t ^= (byte)((byte)i * 11);
                t ^= key;
                t ^= 0xAA;
                key = t;
            }
        }

        public static Type GetColumnType(uint type)
        {
            switch (type)
            {
                case 1: case 12: case 16: return typeof(byte);
                case 2: return typeof(ushort);
                case 3: case 11: case 18: case 27: return typeof(uint);
                case 4: return typeof(ulong);
                case 29: return typeof(GameObjects.Pair<uint, uint>);
                case 5: return typeof(float);
                case 9: case 24: case 26: return typeof(string);
                case 13: case 21: return typeof(short);
                case 20: return typeof(sbyte);
                case 22: return typeof(int);
                // Unknown codes throw here, while columns are added, so the record switch never
                // meets a code it has no case for.
                default: throw new InvalidDataException("Unknown SHN column type " + type);
            }
        }

        private void Load(byte[] file)
        {
            // The size counts the 36 bytes before the body: size 1000 gives a 964-byte body at
            // offset 36, and a size past the file's end makes Crypt index out of range.
            int size = BitConverter.ToInt32(file, CryptHeaderLength);
            int bodyLength = size - CryptHeaderLength - 4;
            Crypt(file, CryptHeaderLength + 4, bodyLength);

            using (var reader = new BinaryReader(new MemoryStream(file, CryptHeaderLength + 4, bodyLength)))
            {
                reader.ReadUInt32(); // header
                uint recordCount = reader.ReadUInt32();
                reader.ReadUInt32(); // default record length
                uint columnCount = reader.ReadUInt32();

                var types = new uint[columnCount];
                var sizes = new int[columnCount];
                for (int c = 0; c < columnCount; c++)
                {
                    string name = ReadFixedString(reader, 48);
                    types[c] = reader.ReadUInt32();
                    sizes[c] = reader.ReadInt32();
                    string unique = name;
                    // Repeated names get a counter, since DataTable rejects duplicate column
                    // names: Name, Name, Name become Name, Name_1, Name_2.
                    for (int n = 1; Columns.Contains(unique); n++)
                        unique = name + "_" + n;
                    Columns.Add(unique, GetColumnType(types[c]));
                }

                for (int r = 0; r < recordCount; r++)
                {
                    long start = reader.BaseStream.Position;
                    // The length counts its own two bytes, because the row ends at start +
                    // recordLength.
                    ushort recordLength = reader.ReadUInt16();
                    var values = new object[columnCount];
                    for (int c = 0; c < columnCount; c++)
                    {
                        switch (types[c])
                        {
                            case 1: case 12: case 16: values[c] = reader.ReadByte(); break;
                            case 2: values[c] = reader.ReadUInt16(); break;
                            case 3: case 11: case 18: case 27: values[c] = reader.ReadUInt32(); break;
                            case 4: values[c] = reader.ReadUInt64(); break;
                            case 29: values[c] = new GameObjects.Pair<uint, uint>(reader.ReadUInt32(), reader.ReadUInt32()); break;
                            case 5: values[c] = reader.ReadSingle(); break;
                            case 9: case 24: values[c] = ReadFixedString(reader, sizes[c]); break;
                            case 13: case 21: values[c] = reader.ReadInt16(); break;
                            case 20: values[c] = reader.ReadSByte(); break;
                            case 22: values[c] = reader.ReadInt32(); break;
                            case 26:
                                // Type 26 text takes whatever the record has left after the
                                // columns before it.
                                int left = (int)(start + recordLength - reader.BaseStream.Position);
                                values[c] = ReadFixedString(reader, left);
                                break;
                        }
                    }
                    // Jumps to the row's end whatever the columns consumed, so padding or unread
                    // bytes don't shift the next row.
                    reader.BaseStream.Position = start + recordLength;
                    Rows.Add(values);
                }
            }
        }

        internal static string ReadFixedString(BinaryReader reader, int length)
        {
            byte[] bytes = reader.ReadBytes(length);
            // Text stops at the first zero byte, and a field with none uses every byte read: 'A',
            // 'B', 0, 'C' gives AB.
            int end = Array.IndexOf(bytes, (byte)0);
            return Encoding.UTF8.GetString(bytes, 0, end < 0 ? bytes.Length : end);
        }
    }
}
