/*
 * Base of every message. packHeader writes a header with zero length and the default check code, a
 * subclass appends its body, and packTail patches both values in place.
 */
using System;
using Crc64;

namespace BookMsg
{
    // 消息头：uint32 长度(长度字段之后的字节数) + uint32 版本 + uint64 校验码 + uint32 协议号，之后是消息体
    // 校验码 = CRC64(整个包，计算时校验码字段填 CRC64.DEFAULT_CHECK_CODE)，与 CRC64.CheckCrc64 一致
    public class MsgHead
    {
        public const uint VERSION = 1;

        public uint protocol_id;

        // 读取消息（默认只有消息头）
        public virtual void getData(ByteArray ba)
        {
            getHeader(ba);
        }

        // 打包消息（默认只有消息头）
        public virtual void packData(ByteArray ba)
        {
            packHeader(ba);
            packTail(ba);
        }

        protected void getHeader(ByteArray ba)
        {
            UInt32 length = 0;
            UInt32 version = 0;
            UInt64 checkCode = 0;
            // Length, version and check code are read and thrown away here; only protocol_id is
            // kept, and nothing is verified.
            ba.read(ref length);
            ba.read(ref version);
            ba.read(ref checkCode);
            ba.read(ref protocol_id);
        }

        protected void packHeader(ByteArray ba)
        {
            ba.write((UInt32)0);
            ba.write(VERSION);
            ba.write(CRC64.DEFAULT_CHECK_CODE);
            ba.write(protocol_id);
        }

        // 回填长度和校验码，不追加字节
        protected void packTail(ByteArray ba)
        {
            // Length is written before the CRC is computed, so the checksum covers the real
            // length. A header-only message of 20 bytes gets length 16. The CRC then replaces the
            // default at offset 8, just after length and version.
            ba.update((UInt32)(ba.size - 4), 0);
            UInt64 crc = CRC64.Compute(ba.getBytes());
            ba.update(crc, 8);
        }
    }
}
