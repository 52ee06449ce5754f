/*
 * Builds two small data files on disk and reads them back through the library's readers: an
 * encrypted binary table read by SHNFile, and a tab-separated text file holding several tables
 * read by ShineTableReader. Each test writes the bytes itself, so the layout written here is the
 * layout the reader must accept. The typed values are then checked through a DataTableReader over
 * the resulting DataTable. Both tests use a temporary file and delete it once the reader is
 * disposed.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using REDLib.IO;
using Xunit;

namespace ZoneServer.Tests.REDLib
{
    public class DataFileTests
    {
        /// <summary>
        /// Copies the ASCII text into a zero-filled array of the given length, so a shorter name
        /// ends in zero bytes; a text longer than length makes Encoding.GetBytes throw.
        /// </summary>
        private static byte[] Fixed(string text, int length)
        {
            var bytes = new byte[length];
            Encoding.ASCII.GetBytes(text, 0, text.Length, bytes, 0);
            return bytes;
        }

        [Fact]
        public void ShnFileIsDecryptedAndReadWithItsColumnTypes()
        {
            var body = new MemoryStream();
            var w = new BinaryWriter(body);
            (string name, uint type, int size)[] columns = { ("ID", 2, 2), ("Name", 9, 8), ("Level", 1, 1), ("Power", 22, 4), ("Desc", 26, 0) };
            // Four uints come before the columns: the second is 2, the number of rows written
            // below, and the last is the column count, 5.
            w.Write(0u); w.Write(2u); w.Write(0u); w.Write((uint)columns.Length);
            // Each column is a 48-byte zero-padded name, a uint type code and an int size. The
            // asserts read these back as ushort for ID, text for Name and Desc, a byte for Level
            // and an int for Power. Desc has size 0, and its values are written zero-terminated,
            // so their length varies by row.
            foreach (var c in columns) { w.Write(Fixed(c.name, 48)); w.Write(c.type); w.Write(c.size); }
            foreach (var (id, name, level, power, desc) in new[] { ((ushort)7, "Sword", (byte)5, -20, "sharp"), ((ushort)300, "Shield", (byte)90, 1000, "") })
            {
                byte[] d = Encoding.ASCII.GetBytes(desc + "\0");
                // Each row starts with its own length, counting these two bytes. For Sword that is
                // 2 + 2 + 8 + 1 + 4 + 6 ("sharp" and its zero) = 23. For Shield the empty text
                // still takes its zero byte, so the row is 18.
                w.Write((ushort)(2 + 2 + 8 + 1 + 4 + d.Length));
                w.Write(id); w.Write(Fixed(name, 8)); w.Write(level); w.Write(power); w.Write(d);
            }
            byte[] plain = body.ToArray();
            // Encrypts the table in place; the asserts only pass if SHNFile undoes this when it
            // loads the file.
            SHNFile.Crypt(plain, 0, plain.Length);

            string path = Path.GetTempFileName();
            using (var f = new BinaryWriter(File.Create(path)))
            {
                // 32 zero bytes, then an int of 36 + body length, which is 32 + 4 + body length,
                // the size of the whole file.
                f.Write(new byte[32]);
                f.Write(36 + plain.Length);
                f.Write(plain);
            }

            using (var file = new SHNFile(path))
            {
                Assert.Equal(2, file.Rows.Count);
                Assert.Equal(typeof(ushort), file.Columns[0].DataType);
                using (var reader = new DataTableReader(file))
                {
                    Assert.True(reader.Read());
                    Assert.Equal("Sword", reader.GetString(1));
                    // Power was written as the int -20 and comes back signed.
                    Assert.Equal(-20, reader.GetInt32(3));
                    Assert.Equal("sharp", reader.GetString(4));
                    Assert.True(reader.Read());
                    Assert.Equal((ushort)300, reader.GetValue(0));
                    Assert.Equal((byte)90, reader.GetByte(2));
                    // The empty description, stored as a lone zero byte, reads as an empty string
                    // rather than null.
                    Assert.Equal("", reader.GetString(4));
                }
            }
            File.Delete(path);
        }

        [Fact]
        public void ShineTextFileGivesEachTableByNameWithTypedRows()
        {
            string path = Path.GetTempFileName();
            // Records are tab-separated lines opened by #record, and they belong to the latest
            // #table, whose #columntype and #columnname lines give the fields. Lines starting with
            // ";" and a ";" cell after the last field must be ignored.
            File.WriteAllText(path, string.Join("\n",
                "; a comment line",
                "#table\tFieldList",
                "#columntype\tINDEX\tBYTE\tWORD\tDWORD",
                "#columnname\tMapIDClient\tType\tSeconds\tX",
                "#record\tRou\t1\t-5\t12000\t; trailing comment",
                "#record\tEldGbl01\t0\t40000\t-7",
                "#table\tOther",
                "#columntype\tSTRING[16]",
                "#columnname\tName",
                "#record\tHello",
                "#end"));

            using (var file = new ShineTableReader(path))
            {
                // Only the two #table lines make tables; the comment line and #end add none.
                Assert.Equal(2, file.Tables.Count);
                using (var reader = new DataTableReader(file["FieldList"]))
                {
                    Assert.True(reader.Read());
                    Assert.Equal("Rou", reader.GetString(0));
                    Assert.Equal((byte)1, reader.GetByte(1));
                    // WORD is read as a signed short, so -5 stays -5.
                    Assert.Equal((short)-5, reader.GetInt16(2));
                    Assert.Equal(12000, reader.GetInt32(3));
                    Assert.True(reader.Read());
                    // 40000 does not fit a short and is kept as its 16-bit pattern. GetInt16 gives
                    // 40000 − 65536 = −25536, and the cast back to ushort gives 40000 again.
                    Assert.Equal((ushort)40000, (ushort)reader.GetInt16(2));
                    Assert.Equal(-7, reader.GetInt32(3));
                    // The trailing comment on the first record does not become a row, so only two
                    // rows exist.
                    Assert.False(reader.Read());
                }
                // The STRING[16] column comes back as a plain string in the table's rows.
                Assert.Equal("Hello", file["Other"].Rows[0][0]);
            }
            File.Delete(path);
        }
    }
}
