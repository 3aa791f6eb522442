/*
 * Wraps BinaryReader and BinaryWriter so that reading and writing short, int, long and their
 * unsigned forms passes through an optional byte reversal controlled by a per-instance flag. Byte
 * arrays, chars, floating-point and other values keep the base behavior. The reader and writer
 * each keep their own flag, both defaulting to true, so both must be set the same way for written
 * data to read back unchanged. The flag may be changed between calls and affects only later reads
 * or writes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace System.IO
{
    /// <summary>
    /// BinaryReader を機能拡張して、
    /// デフォルトがリトルエンディアンに対応したもの
    /// ・数値型(short, int, ushort, uint)はリトルエンディアンで読み込む
    /// ・配列型(byte[]やchar[],buf)はそのまま読み込む
    /// </summary>
    public class BinaryReaderEx :BinaryReader
    {
        public BinaryReaderEx(Stream input) : base(input) { }

        public BinaryReaderEx(Stream input, Encoding encoding) : base(input, encoding) { }

        /// <summary>
        /// エンディアンを設定する
        /// </summary>
        /// <param name="isLittleEndianMotorolaFormat">リトルエンディアンならtrue</param>
        public void setEndian(bool isLittleEndianMotorolaFormat)
        {
            isLittleEndian = isLittleEndianMotorolaFormat;
        }

        /// <summary>
        /// When true, the numeric overrides reverse the bytes before BitConverter, which uses the
        /// host's byte order, so true gives the order opposite to the host's.
        /// </summary>
        private bool isLittleEndian = true;

        //数値型は、エンディアン
        public override short ReadInt16()
        {
            byte[] ary = base.ReadBytes(2);
            // Example: stream bytes 01 02 become 02 01, and on a little-endian host BitConverter
            // then yields 0x0102 = 258, while false would yield 513. If fewer than two bytes
            // remain, ReadBytes returns a shorter array and BitConverter throws instead of
            // returning a value.
            if (this.isLittleEndian) { ary = ary.Reverse().ToArray(); } //リトルエンディアンならバイト順を反転
            return BitConverter.ToInt16(ary, 0);
        }

        public override int ReadInt32()
        {
            byte[] ary = base.ReadBytes(4);
            if (this.isLittleEndian) { ary = ary.Reverse().ToArray(); }
            return BitConverter.ToInt32(ary, 0);
        }

        public override long ReadInt64()
        {
            byte[] ary = base.ReadBytes(8);
            if (this.isLittleEndian) { ary = ary.Reverse().ToArray(); }
            return BitConverter.ToInt64(ary, 0);
        }

        public override ushort ReadUInt16()
        {
            byte[] ary = base.ReadBytes(2);
            if (this.isLittleEndian) { ary = ary.Reverse().ToArray(); }
            return BitConverter.ToUInt16(ary, 0);
        }

        public override uint ReadUInt32()
        {
            byte[] ary = base.ReadBytes(4);
            if (this.isLittleEndian) { ary = ary.Reverse().ToArray(); }
            return BitConverter.ToUInt32(ary, 0);
        }

        public override ulong ReadUInt64()
        {
            byte[] ary = base.ReadBytes(8);
            if (this.isLittleEndian) { ary = ary.Reverse().ToArray(); }
            return BitConverter.ToUInt64(ary, 0);
        }

    }


    /// <summary>
    /// 機能拡張
    /// </summary>
    public class BinaryWriterEx : BinaryWriter
    {
        public BinaryWriterEx(Stream output) : base(output) { }
        public BinaryWriterEx(Stream output,Encoding encoding) : base(output, encoding) { }

        /// <summary>
        /// Kept separately from the reader's flag and not shared with it.
        /// </summary>
        private bool isLittleEndian = true; //リトルエンディアンならtrue

        public override void Write(ulong value)
        {
            writeWithEndian(BitConverter.GetBytes(value));
        }

        public override void Write(uint value)
        {
            writeWithEndian(BitConverter.GetBytes(value));
        }

        public override void Write(ushort value)
        {
            writeWithEndian(BitConverter.GetBytes(value));
        }

        public override void Write(long value)
        {
            writeWithEndian(BitConverter.GetBytes(value));
        }

        public override void Write(int value)
        {
            writeWithEndian(BitConverter.GetBytes(value));
        }

        public override void Write(short value)
        {
            writeWithEndian(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// エンディアンを設定する
        /// </summary>
        /// <param name="isLittleEndianMotorolaFormat">リトルエンディアンならtrue</param>
        public void setEndian(bool isLittleEndianMotorolaFormat)
        {
            isLittleEndian = isLittleEndianMotorolaFormat;
        }

        /// <summary>
        /// エンディアンに従って、配列を反転しているかどうかを行い、writeメソッドをオーバーロードしている
        /// </summary>
        /// <param name="ary">byte配列</param>
        private void writeWithEndian(byte[] ary)
        {
            if (this.isLittleEndian)
            {
                // The reversal mirrors the reader, so an int written with this flag true reads
                // back equal through a reader whose flag is also true.
                byte[] littleAry = ary.Reverse().ToArray(); //数値型は、Littleの場合は配列を反転させる
                // Write(byte[]) is not overridden here, so this emits the bytes as they are
                // without recursing into the numeric overrides.
                this.Write(littleAry);
            }
            else
            {
                this.Write(ary);
            }
        }

    }

}
