/*
 * Checks the framing shared by BookMsg requests and responses by building frames and reading them
 * back byte by byte. A packed login request is checked field by field against the header layout
 * and body order, and a login response is written by hand and parsed by RecLogin. ByteArray.insert
 * is checked for position and byte order, and each byte after the length is flipped in turn to
 * show that CRC64.CheckCrc64 rejects the frame. No test here touches the game scene, so the class
 * is not in the "game" collection.
 */
using System;
using System.Buffers.Binary;
using BookMsg;
using Crc64;
using Xunit;

namespace Book.Tests
{
    // Wire framing of BookMsg messages: uint32 length, uint32 version, uint64 CRC64, uint32 id, body (big-endian).
    public class ProtocolTests
    {
        /// <summary>
        /// Builds the ReqLogin frame used by two tests. packData writes the header as well as the
        /// body into the ByteArray, so getBytes returns a complete frame whose body starts at
        /// offset 20.
        /// </summary>
        static byte[] PackLogin()
        {
            ReqLogin req = new ReqLogin();
            req.action = 1;
            req.code = "20230101";
            req.pwd = "0123456789abcdef0123456789abcdef";
            req.schoolID = 3;
            req.platform = "android";
            req.machineCode = "00:11:22:33:44:55";
            req.version = "1.0.2";
            ByteArray ba = new ByteArray();
            req.packData(ba);
            return ba.getBytes();
        }

        [Fact]
        public void RequestFramePassesCheckAndCarriesIdAndFields()
        {
            byte[] frame = PackLogin();

            Assert.True(CRC64.CheckCrc64(frame));
            // The length field counts the bytes after itself, so an 80-byte frame carries 76.
            // Offsets are: length 0..3, version 4..7, check code 8..15, protocol id 16..19, body
            // from 20. ReqLogin uses id 2000.
            Assert.Equal((uint)(frame.Length - 4), BinaryPrimitives.ReadUInt32BigEndian(frame.AsSpan(0)));
            Assert.Equal(MsgHead.VERSION, BinaryPrimitives.ReadUInt32BigEndian(frame.AsSpan(4)));
            Assert.Equal(2000u, BinaryPrimitives.ReadUInt32BigEndian(frame.AsSpan(16)));

            // ByteArray(frame, 20) starts reading at the body. Fields must be read in the order
            // and width packData wrote them: a byte, two strings, a uint, then three strings.
            // body.end being true after the last read shows that nothing extra was written.
            ByteArray body = new ByteArray(frame, 20);
            byte action = 0;
            string code = null, pwd = null, platform = null, machineCode = null, version = null;
            uint schoolID = 0;
            body.read(ref action);
            body.read(ref code);
            body.read(ref pwd);
            body.read(ref schoolID);
            body.read(ref platform);
            body.read(ref machineCode);
            body.read(ref version);
            Assert.Equal(1, action);
            Assert.Equal("20230101", code);
            Assert.Equal("0123456789abcdef0123456789abcdef", pwd);
            Assert.Equal(3u, schoolID);
            Assert.Equal("android", platform);
            Assert.Equal("00:11:22:33:44:55", machineCode);
            Assert.Equal("1.0.2", version);
            Assert.True(body.end);
        }

        [Fact]
        public void ResponseWrittenByHandParsesIntoFields()
        {
            ByteArray ba = new ByteArray();
            // Placeholders give the header its final size; after the body is written, update
            // overwrites them in place at offsets 0 and 8.
            ba.write((uint)0);                      // length, filled below
            ba.write(MsgHead.VERSION);
            ba.write(CRC64.DEFAULT_CHECK_CODE);     // check code, filled below
            // RecLogin's frame carries id 22000. The body below must match RecLogin's read order
            // field for field, or every later field would be read from the wrong bytes.
            ba.write(22000u);
            ba.write((sbyte)1);                     // result
            ba.write(42u);                          // userID
            ba.write("20230101");                   // account
            ba.write("小明");                       // name
            ba.write(3u);                           // schoolID
            ba.write("实验小学");                   // schoolName
            ba.write(7u);                           // gradeID
            ba.write((byte)2);                      // gradeNo
            ba.write(71u);                          // classID
            ba.write((byte)1);                      // classNo
            ba.write(500u);                         // gold
            ba.write(12u);                          // star
            ba.write((byte)1);                      // sex
            ba.write(301u);                         // pet
            ba.write(201u);                         // cloth
            ba.write(5u);                           // lastBookID
            ba.write(2u);                           // lastChapterID
            ba.write((byte)3);                      // checkinDay
            ba.write(9u);                           // checkinCount
            ba.write((byte)0);                      // fingerFlag
            // Each list is a ushort count followed by that many entries: one config entry of two
            // strings, one bag entry of two uints, and one notice of a uint, a byte and a string.
            ba.write((ushort)1);                    // listConfig
            ba.write("antiAddiction");
            ba.write("2400");
            ba.write((ushort)1);                    // listBag
            ba.write(101u);
            ba.write(4u);
            ba.write((ushort)1);                    // listNotice
            ba.write(8u);
            ba.write((byte)1);
            ba.write("欢迎");
            ba.write((byte)0);                      // specialFlag
            ba.write(3600u);                        // leftTimeInDay
            // The length is the size minus its own 4 bytes and is set before the CRC is computed,
            // so the checksum runs over the final bytes. Compute runs over the whole frame while
            // offset 8 still holds DEFAULT_CHECK_CODE, and the CheckCrc64 assertion below passes
            // only if verification treats that field the same way.
            ba.update((uint)(ba.size - 4), 0);
            ba.update(CRC64.Compute(ba.getBytes()), 8);
            byte[] frame = ba.getBytes();

            Assert.True(CRC64.CheckCrc64(frame));
            // Only some fields are asserted, but each one reads correctly only if every field
            // before it was consumed at the right width.
            RecLogin rec = new RecLogin(frame);
            Assert.Equal(22000u, rec.protocol_id);
            Assert.Equal(1, rec.result);
            Assert.Equal(42u, rec.userID);
            Assert.Equal("小明", rec.name);
            Assert.Equal("实验小学", rec.schoolName);
            Assert.Equal(2, rec.gradeNo);
            Assert.Equal(1, rec.classNo);
            Assert.Equal(500u, rec.gold);
            Assert.Equal(2u, rec.lastChapterID);
            Assert.Equal(9u, rec.checkinCount);
            Assert.Equal("antiAddiction", rec.listConfig[0].key);
            Assert.Equal("2400", rec.listConfig[0].value);
            Assert.Equal(101u, rec.listBag[0].itemID);
            Assert.Equal(4u, rec.listBag[0].itemCount);
            Assert.Equal("欢迎", rec.listNotice[0].note);
            Assert.Equal(3600u, rec.leftTimeInDay);
        }

        [Fact]
        public void AnInsertedUInt16IsInNetworkOrderAsTheReaderReadsIt()
        {
            ByteArray ba = new ByteArray();
            // 0x0506 is written first and insert(0x0102, 0) puts 0x0102 in front of it. A
            // big-endian insert gives bytes 01 02 05 06; had insert written little-endian, the
            // first read would return 0x0201.
            ba.write((ushort)0x0506);
            ba.insert(0x0102, 0);
            ushort first = 0, second = 0;
            ByteArray read = new ByteArray(ba.getBytes());
            read.read(ref first);
            read.read(ref second);
            Assert.Equal(new ushort[] { 0x0102, 0x0506 }, new[] { first, second });
        }

        [Fact]
        public void AnyCorruptedByteFailsTheCheck()
        {
            byte[] good = PackLogin();
            // Each pass clones the good frame, so only one byte differs. XOR with 0x10 flips bit 4
            // of that byte, and the assertion message names the failing index.
            for (int i = 4; i < good.Length; i++)   // bytes 0..3 hold the length CheckCrc64 trusts to read
            {
                byte[] bad = (byte[])good.Clone();
                bad[i] ^= 0x10;
                Assert.False(CRC64.CheckCrc64(bad), "byte " + i);
            }
        }
    }
}
