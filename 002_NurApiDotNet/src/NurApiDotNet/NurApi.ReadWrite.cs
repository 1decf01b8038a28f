using System;
using System.Collections.Generic;
using NurApiDotNet;

using NurApiDotNet.Commands;
using NurApiDotNet.Exceptions;
 
namespace NurApiDotNet
{
    public partial class NurApi
    {
        /// <summary>
        /// Custom read a tag
        /// </summary>
        /// <param name="rdCmd">Opcode of the custom read command (up to 8 bits)</param>
        /// <param name="cmdBits">How many bits the command byte takes</param>
        /// <param name="rdBank">Read memory bank</param>
        /// <param name="bankBits">Bits used to indicate the memory bank</param>
        /// <param name="passwd">Single word access password (for access memories)</param>
        /// <param name="secured">Use secured protocol</param>
        /// <param name="sBank">Select (mask) memory bank</param>
        /// <param name="sAddress">Select (mask) memory bank address</param>
        /// <param name="sMaskBitLength">Select mask length in bits</param>
        /// <param name="sMask">Select (mask) byte array buffer</param>
        /// <param name="rdAddress">Read tag address</param>
        /// <param name="rdByteCount">Read tag byte count</param>
        /// <returns>Returns the read data</returns>
        public byte[] CustomReadSingulatedTag(uint rdCmd, byte cmdBits,
            uint rdBank, byte bankBits, uint passwd, bool secured,
            byte sBank, uint sAddress, Int32 sMaskBitLength, byte[] sMask,
            uint rdAddress, Int32 rdByteCount)
        {
            // The opcode is widened to int and the bank narrowed to byte here, so a rdBank above
            // 255 keeps only its low eight bits.
            var cmd = new NurCmdCustomReadTag(
                (int)rdCmd, cmdBits, (byte)rdBank, bankBits, passwd, secured, 
                sBank, sAddress, sMaskBitLength, sMask, rdAddress, rdByteCount);
            // Execute runs the command against this reader and returns only after it completes, so
            // GetResponse below reads the finished result.
            cmd.Execute(this);
            return cmd.GetResponse();
        }

        /// <summary>
        /// Custom read a tag
        /// </summary>
        /// <param name="rdCmd">Opcode of the custom read command (up to 8 bits)</param>
        /// <param name="cmdBits">How many bits the command byte takes</param>
        /// <param name="rdBank">Read memory bank</param>
        /// <param name="bankBits">Bits used to indicate the memory bank</param>
        /// <param name="passwd">Single word access password (for access memories)</param>
        /// <param name="secured">Use secured protocol</param>
        /// <param name="sBank">Select (mask) memory bank</param>
        /// <param name="sAddress">Select (mask) memory bank address</param>
        /// <param name="sMask">Select (mask) byte array buffer</param>
        /// <param name="rdAddress">Read tag address</param>
        /// <param name="rdByteCount">Read tag byte count</param>
        /// <returns>Returns the read data</returns>
        public byte[] CustomReadSingulatedTag(uint rdCmd, byte cmdBits,
            uint rdBank, byte bankBits, uint passwd, bool secured,
            byte sBank, uint sAddress, byte[] sMask, uint rdAddress, byte rdByteCount)
        {
            // The mask length is always taken as whole bytes (sMask.Length * 8), so this overload
            // cannot select on a partial last byte; use the overload with sMaskBitLength for that.
            // A null sMask throws here before any command is built.
            return CustomReadSingulatedTag(rdCmd, cmdBits, rdBank, bankBits, passwd, secured, sBank, sAddress, sMask.Length * 8, sMask, rdAddress, (Int32)rdByteCount);
        }
        /// <summary>
        /// Custom read a tag
        /// </summary>
        /// <param name="rdCmd">Opcode of the custom read command (up to 8 bits)</param>
        /// <param name="cmdBits">How many bits the command byte takes</param>
        /// <param name="rdBank">Read memory bank</param>
        /// <param name="bankBits">Bits used to indicate the memory bank</param>
        /// <param name="passwd">Single word access password (for access memories)</param>
        /// <param name="secured">Use secured protocol</param>
        /// <param name="epc">EPC byte buffer</param>
        /// <param name="rdAddress">Read tag address</param>
        /// <param name="rdByteCount">Read tag byte count</param>
        /// <returns>Returns the read data</returns>
        public byte[] CustomReadTagByEPC(uint rdCmd, byte cmdBits,
            uint rdBank, byte bankBits, uint passwd, bool secured, byte[] epc, uint rdAddress, Int32 rdByteCount)
        {
            // Tags are picked by matching the whole EPC against memory bank 1 at the select
            // address NUR_DC_RXLF80k, the same bank and address every ByEPC method in this file
            // uses. The mask length is epc.Length * 8 bits, so a 12-byte EPC gives a 96-bit mask.
            return CustomReadSingulatedTag(rdCmd,
                cmdBits,
                rdBank,
                bankBits,
                passwd,
                secured,
                (byte)1,
                NUR_DC_RXLF80k,
                epc.Length*8,
                epc,
                rdAddress,
                rdByteCount);
        }

        //////////////////////////////////////////////////////////////////
        //
        // Tag Write
        //
        //

        /// <summary>
        /// Singulated Tag Write
        /// Writes a tag memory.
        /// It first singulates a single tag using the given mask. Given access password is used for all operations.
        /// </summary>
        /// <param name="passwd">Access password of the tag</param>
        /// <param name="secured">Enable secured part of the command.</param>
        /// <param name="sBank">Select target memory bank</param>
        /// <param name="sAddress">Select tag memory address</param>
        /// <param name="sMask">Select mask</param>
        /// <param name="wrBank">Bank to Write</param>
        /// <param name="wrAddress">Write address</param>
        /// <param name="wrBuffer">Buffer that contains new data</param>
        /// <param name="wrBufferPos">Offset to wrBuffer</param>
        /// <param name="wrBufferLen">Write data length</param>
        public void WriteSingulatedTag(uint passwd, bool secured, byte sBank, uint sAddress, Int32 sMaskBitLength, byte[] sMask, byte wrBank, uint wrAddress, byte[] wrBuffer, Int32 wrBufferPos, Int32 wrBufferLen)
        {
            // Only the write buffer is checked here. A null sMask or an out-of-range position or
            // length is left to Array.Copy or to the command itself.
            if (wrBuffer == null)
                throw new NurApiInvalidParameterException("Write buffer is NULL", "WriteSingulatedTag");

            // A nonzero wrBufferPos copies the wrBufferLen bytes that start there into a new
            // array, because the write commands take data from index zero. With wrBufferPos of 0
            // the caller's array is passed as it is, and wrBufferLen still limits how much of it
            // is written.
            byte[] buf;
            if (wrBufferPos != 0)
            {
                buf = new byte[wrBufferLen];
                // Array.Copy throws if wrBufferPos + wrBufferLen runs past the end of wrBuffer.
                // For example, position 4 with length 8 needs at least 12 bytes.
                Array.Copy(wrBuffer, wrBufferPos, buf, 0, wrBufferLen);
            }
            else
                buf = wrBuffer;

            // mUseBlockWrite chooses the command type for all three write entry points in this
            // file. Both branches take the same arguments, so a change to one branch should be
            // made to the other as well.
            if (mUseBlockWrite)
            {
                var tw = new NurCmdBlockWrite(
                    passwd,
                    secured,
                    sBank,
                    sAddress,
                    sMaskBitLength,
                    sMask,
                    wrBank,
                    wrAddress,
                    wrBufferLen,
                    buf);
                // The write is sent as a block write to the tag picked by the select mask.
                tw.Execute(this);
            }
            else
            {
                var tw = new NurCmdWriteTag(
                    passwd,
                    secured,
                    sBank,
                    sAddress,
                    sMaskBitLength,
                    sMask,
                    wrBank,
                    wrAddress,
                    wrBufferLen,
                    buf);
                // The write is sent as an ordinary tag write to the tag picked by the select mask.
                tw.Execute(this);
            }
        }

        /// <summary>
        /// Singulated Tag Write
        /// Written a tag memory.
        /// It first singulates a single tag using the given mask. Given access password is used for all operations.
        /// </summary>
        /// <param name="passwd">Access password of the tag</param>
        /// <param name="secured">Enable secured part of the command.</param>
        /// <param name="sBank">Select target memory bank</param>
        /// <param name="sAddress">Select tag memory address</param>
        /// <param name="sMask">Select mask</param>
        /// <param name="wrBank">Bank to write</param>
        /// <param name="wrAddress">Write address</param>
        /// <param name="wrBuffer">Buffer that contains the new data</param>
        public void WriteSingulatedTag(uint passwd, bool secured, byte sBank, uint sAddress, Int32 sMaskBitLength, byte[] sMask, byte wrBank, uint wrAddress, byte[] wrBuffer)
        {
            // The whole buffer is written from offset 0, so no copy is made. A null wrBuffer
            // throws a NullReferenceException on .Length here, before the NULL check in the
            // overload it calls is reached.
            WriteSingulatedTag(passwd, secured, sBank, sAddress, sMaskBitLength, sMask, wrBank, wrAddress, wrBuffer, 0, wrBuffer.Length);
        }

        /// <summary>
        /// Singulated Tag Write
        /// Writes a tag memory.
        /// It first singulates a single tag using the given mask. Given access password is used for all operations.
        /// </summary>
        /// <param name="passwd">Access password of the tag</param>
        /// <param name="secured">Enable secured part of the command.</param>
        /// <param name="sBank">Select target memory bank</param>
        /// <param name="sAddress">Select tag memory address</param>
        /// <param name="sMask">Select mask</param>
        /// <param name="wrBank">Bank to Write</param>
        /// <param name="wrAddress">Write address</param>
        /// <param name="wrBuffer">Buffer that contains the new data to write</param>
        public void WriteSingulatedTag(uint passwd, bool secured, byte sBank, uint sAddress, byte[] sMask, byte wrBank, uint wrAddress, byte[] wrBuffer)
        {
            // The mask length is whole bytes of sMask. A 4-byte mask gives 32 bits.
            WriteSingulatedTag(passwd, secured, sBank, sAddress, sMask.Length * 8, sMask, wrBank, wrAddress, wrBuffer);
        }

        /// <summary>
        /// Non-singulated Tag Write
        /// Writes a tag memory.
        /// If multiple tags are in field, this operations works on a tag that singulates first.
        /// </summary>
        /// <param name="passwd">Access password of the tag</param>
        /// <param name="secured">Enable secured part of the command.</param>
        /// <param name="wrBank">Bank to write</param>
        /// <param name="wrAddress">Write address</param>
        /// <param name="wrBuffer">Buffer that contains the new data</param>
        /// <param name="wrBufferPos">Write buffer offset</param>
        /// <param name="wrBufferLen">Write buffer data length</param>
        public void WriteTag(uint passwd, bool secured, byte wrBank, uint wrAddress, byte[] wrBuffer, Int32 wrBufferPos, Int32 wrBufferLen)
        {
            // Only the write buffer is checked. This method passes no select mask of its own.
            if (wrBuffer == null)
                throw new NurApiInvalidParameterException("Write buffer is NULL", "WriteTag");

            // The buffer is copied only for a nonzero offset. This is the same rule as in
            // WriteSingulatedTag.
            byte[] buf;
            if (wrBufferPos != 0)
            {
                buf = new byte[wrBufferLen];
                Array.Copy(wrBuffer, wrBufferPos, buf, 0, wrBufferLen);
            }
            else
                buf = wrBuffer;

            // The command type is chosen by the same mUseBlockWrite flag as in the singulated
            // write.
            if (mUseBlockWrite)
            {
                // A select bank, address and bit length of 0 with a null mask mean no selection.
                // The command then acts on whichever tag answers first.
                var tw = new NurCmdBlockWrite(
                     passwd,
                     secured,
                     0,
                     0,
                     0,
                     null,
                     wrBank,
                     wrAddress,
                     wrBufferLen,
                     buf);
                tw.Execute(this);
            }
            else
            {
                // The empty select arguments here match the block-write branch above.
                var tw = new NurCmdWriteTag(
                    passwd,
                    secured,
                    0,
                    0,
                    0,
                    null,
                    wrBank,
                    wrAddress,
                    wrBufferLen,
                    buf);
                tw.Execute(this);
            }
        }
        /// <summary>
        /// Non-singulated Tag Write
        /// Writes a tag memory.
        /// If multiple tags are in field, this operations works on a tag that singulates first.
        /// </summary>
        /// <param name="passwd">Access password of the tag</param>
        /// <param name="secured">Enable secured part of the command.</param>
        /// <param name="wrBank">Bank to write</param>
        /// <param name="wrAddress">Write address</param>
        /// <param name="wrBuffer">Buffer that contains the new data</param>
        public void WriteTag(uint passwd, bool secured, byte wrBank, uint wrAddress, byte[] wrBuffer)
        {
            // A null wrBuffer fails on .Length here, before the overload's NULL check can run.
            WriteTag(passwd, secured, wrBank, wrAddress, wrBuffer, 0, wrBuffer.Length);
        }

        /// <summary>
        /// Non-singulated Tag Write
        /// Writes a tag memory.
        /// If multiple tags are in field, this operations works on a tag that singulates first.
        /// </summary>
        /// <param name="passwd">Access password of the tag</param>
        /// <param name="secured">Enable secured part of the command.</param>
        /// <param name="epc">EPC byte buffer</param>
        /// <param name="wrBank">Bank to write</param>
        /// <param name="wrAddress">Write address</param>
        /// <param name="wrBuffer">Buffer where the new data to write</param>
        /// <param name="wrBufferPos">Write buffer offset</param>
        /// <param name="wrBufferLen">Write buffer data length</param>
        public void WriteTagByEPC(uint passwd, bool secured, byte[] epc, byte wrBank, uint wrAddress, byte[] wrBuffer, Int32 wrBufferPos, Int32 wrBufferLen)
        {
            // Only wrBuffer is checked. A null epc throws a NullReferenceException at epc.Length *
            // 8 further down.
            if (wrBuffer == null)
                throw new NurApiInvalidParameterException("Write buffer is NULL", "WriteTagByEPC");

            // The buffer is copied only for a nonzero offset, as in the other write methods.
            byte[] buf;
            if (wrBufferPos != 0)
            {
                buf = new byte[wrBufferLen];
                Array.Copy(wrBuffer, wrBufferPos, buf, 0, wrBufferLen);
            }
            else
                buf = wrBuffer;

            // The EPC selection below is the same in both branches: bank 1, address
            // NUR_DC_RXLF80k, and the whole EPC as the mask.
            if (mUseBlockWrite)
            {
                // The block write selects the tag by its full EPC.
                var tw = new NurCmdBlockWrite(
                    passwd,
                    secured,
                    1,
                    NUR_DC_RXLF80k,
                    epc.Length * 8,
                    epc,
                    wrBank,
                    wrAddress,
                    wrBufferLen,
                    buf);
                tw.Execute(this);
            }
            else
            {
                // The ordinary write selects the tag by its full EPC.
                var tw = new NurCmdWriteTag(passwd,
                    secured,
                    1,
                    NUR_DC_RXLF80k,
                    epc.Length * 8,
                    epc,
                    wrBank,
                    wrAddress,
                    wrBufferLen,
                    buf);
                tw.Execute(this);
            }
        }
        /// <summary>
        /// Non-singulated Tag Write
        /// Writes a tag memory.
        /// If multiple tags are in field, this operations works on a tag that singulates first.
        /// </summary>
        /// <param name="passwd">Access password of the tag</param>
        /// <param name="secured">Enable secured part of the command.</param>
        /// <param name="epc">EPC byte buffer</param>
        /// <param name="wrBank">Bank to write</param>
        /// <param name="wrAddress">Write address</param>
        /// <param name="wrBuffer">Buffer where the new data to write</param>
        public void WriteTagByEPC(uint passwd, bool secured, byte[] epc, byte wrBank, uint wrAddress, byte[] wrBuffer)
        {
            // The whole wrBuffer is written from offset 0.
            WriteTagByEPC(passwd, secured, epc, wrBank, wrAddress, wrBuffer, 0, wrBuffer.Length);
        }



        //////////////////////////////////////////////////////////////////
        //
        // SetAccessPassword
        //
        //

        /// <summary>
        /// Set new access password to a tag
        /// </summary>
        /// <param name="passwd">Current access password</param>
        /// <param name="secured">Use secured communication</param>
        /// <param name="sBank">Select mask (memory bank) for tag singulation</param>
        /// <param name="sAddress">Select mask (memory address) for tag singulation</param>
        /// <param name="sMaskBitLength">Select mask length in bits</param>
        /// <param name="sMask">Select mask</param>
        /// <param name="newPasswd">New access password</param>
        /// <remarks>
        /// This method uses the NurCmdWriteTag to write the new password to the tag. 
        /// Defaults 1 second timeout, so if the singulated tag is lost during this write operation an exception will raise.
        /// 
        /// Note! This operation just sets a new access password to a tag without any notice if the new password 
        /// was successfully stored in the tag. To ensure this, the tag has to be checked with GetAccessPassword()
        /// </remarks>
        public void SetAccessPassword(uint passwd, bool secured, byte sBank, uint sAddress, Int32 sMaskBitLength, byte[] sMask, uint newPasswd)
        {
            // The buffer holds one 32-bit password, which is two 16-bit tag words.
            byte[] wr_buf = new byte[4];

            // The byte order is swapped before packing so that the password reaches the tag in the
            // order the tag stores it. GetAccessPassword applies the same SwapEndian after
            // reading, so the two methods must keep matching byte orders, or a password written
            // here will read back scrambled.
            NurPacket.PacketDword(wr_buf, 0, SwapEndian(newPasswd));

            // Bank 0 is the reserved memory bank. The access password is stored in words 2 and 3
            // of it, which is why the word address below is 2 and the length is 4 bytes.
            var tw = new NurCmdWriteTag(
                passwd,
                secured,
                sBank,
                sAddress,
                sMaskBitLength,
                sMask,
                0,
                2,					// acc word address
                4,					// acc word uint count (2 words = 4 bytes)
                wr_buf);
            // A successful Execute does not mean the new password was stored. Read it back with
            // GetAccessPassword to confirm it.
            tw.Execute(this);
        }

        /// <summary>
        /// Set new access password to a tag
        /// </summary>
        /// <param name="passwd">Current access password</param>
        /// <param name="secured">Use secured communication</param>
        /// <param name="sBank">Select mask (memory bank) for tag singulation</param>
        /// <param name="sAddress">Select mask (memory address) for tag singulation</param>
        /// <param name="sMask">Select</param>
        /// <param name="newPasswd">New access password</param>
        /// <remarks>
        /// This method uses the NurCmdWriteTag to write the new password to the tag. 
        /// Defaults 1 second timeout, so if the singulated tag is lost during this write operation an exception will raise.
        /// 
        /// Note! This operation just sets a new access password to a tag without any notice if the new password 
        /// was successfully stored in the tag. To ensure this, the tag has to be checked with GetAccessPassword()
        /// </remarks>
        public void SetAccessPassword(uint passwd, bool secured, byte sBank, uint sAddress, byte[] sMask, uint newPasswd)
        {
            // The mask length is whole bytes of sMask.
            SetAccessPassword(passwd, secured, sBank, sAddress, sMask.Length * 8, sMask, newPasswd);
        }

        /// <summary>
        /// Set new access password to a tag
        /// </summary>
        /// <param name="passwd">Current access password</param>
        /// <param name="secured">Use secured communication</param>
        /// <param name="epc">EPC to identify the tag</param>
        /// <param name="newPasswd">New access password</param>
        /// <remarks>
        /// This method uses the NurCmdWriteTag to write the new password to the tag. 
        /// Defaults 1 second timeout, so if the singulated tag is lost during this write operation an exception will raise.
        /// 
        /// Note! This operation just sets a new access password to a tag without any notice if the new password 
        /// was successfully stored in the tag. To ensure this, the tag has to be checked with GetAccessPassword()
        /// </remarks>
        public void SetAccessPasswordByEPC(uint passwd, bool secured, byte[] epc, uint newPasswd)
        {
            // The tag is selected by its full EPC in bank 1 at NUR_DC_RXLF80k.
            SetAccessPassword(passwd, secured, 1, NUR_DC_RXLF80k, epc.Length * 8, epc, newPasswd);
        }

        /// <summary>
        /// Gets tag access password
        /// </summary>
        /// <param name="passwd">Access password to secure communication, 0 for default.</param>
        /// <param name="secured">Use secured communication</param>
        /// <param name="sBank">Select mask (memory bank)</param>
        /// <param name="sAddress">Select mask (memory bank address)</param>
        /// <param name="sMaskBitLength">Select mask length in bits</param>
        /// <param name="sMask">Select mask</param>
        /// <returns>Returns the 32-bit password</returns>
        public uint GetAccessPassword(uint passwd, bool secured, byte sBank, uint sAddress, Int32 sMaskBitLength, byte[] sMask)
        {
            // Reads 4 bytes from reserved bank 0 at word address 2, which is the two
            // access-password words written by SetAccessPassword.
            byte[] tmp;
            tmp = ReadSingulatedTag(passwd, 
                secured,
                sBank,
                sAddress, 
                sMaskBitLength, 
                sMask,
                0, 
                2, 
                4 // 2 words
                );
            // The byte order must match the SwapEndian used on the write side. BytesToDword reads
            // from offset 0, so the read must return at least 4 bytes.
            return SwapEndian(NurPacket.BytesToDword(tmp, 0));
        }

        /// <summary>
        /// Get access password from tag
        /// </summary>
        /// <param name="passwd">Access password to secure communication, 0 for default.</param>
        /// <param name="secured">Use secured communication</param>
        /// <param name="epc">EPC identifying the tag</param>
        /// <returns>Returns the 32-bit password</returns>
        public uint GetAccessPasswordByEPC(uint passwd, bool secured, byte[] epc)
        {
            // The tag is selected by its full EPC.
            return this.GetAccessPassword(passwd, secured, 1, NUR_DC_RXLF80k, epc.Length * 8, epc);
        }


        //////////////////////////////////////////////////////////////////
        //
        // SetKillPassword
        //
        //

        /// <summary>
        /// Sets a new kill password to the given tag
        /// </summary>
        /// <param name="passwd">Access password of the tag</param>
        /// <param name="secured">Use secured communication</param>
        /// <param name="sBank">Select mask (memory bank) for tag singulation</param>
        /// <param name="sAddress">Select mask (memory address) for tag singulation</param>
        /// <param name="sMaskBitLength">Select mask length in bits</param>
        /// <param name="sMask">Select mask</param>
        /// <param name="newPasswd">New kill password</param>
        /// <remarks>
        /// This method uses the NurCmdWriteTag to write the new password to the tag.
        /// Defaults 1 second timeout, so if the singulated tag is lost during this write operation an exception will raise.
        /// 
        /// Note! This operation just sets a new acccess kill to a tag without any notice if the new password 
        /// was successfully stored in the tag. To ensure this, the tag has to be checked with GetKillPassword()
        /// </remarks>
        public void SetKillPassword(uint passwd, bool secured, byte sBank, uint sAddress, Int32 sMaskBitLength, byte[] sMask, uint newPasswd)
        {
            // The buffer holds the 32-bit kill password as two words.
            byte[] wr_buf = new byte[4];

            // The same byte-order swap as SetAccessPassword is used, and it is undone by
            // GetKillPassword.
            NurPacket.PacketDword(wr_buf, 0, SwapEndian(newPasswd));

            // The kill password is stored in reserved bank 0, words 0 and 1, so the address is 0
            // and the length is 4 bytes.
            var tw = new NurCmdWriteTag(
                passwd,
                secured,
                sBank,
                sAddress,
                sMaskBitLength,
                sMask,
                0,
                0,					// kill word address
                4,					// kill word and password uint count (2 words = 4 bytes)
                wr_buf);
            // A successful Execute does not mean the new password was stored. Read it back with
            // GetKillPassword to confirm it.
            tw.Execute(this);
        }

        /// <summary>
        /// Sets a new kill password to the given tag
        /// </summary>
        /// <param name="passwd">Access password of the tag</param>
        /// <param name="secured">Use secured communication</param>
        /// <param name="sBank">Select mask (memory bank) for tag singulation</param>
        /// <param name="sAddress">Select mask (memory address) for tag singulation</param>
        /// <param name="sMask">Select mask</param>
        /// <param name="newPasswd">New kill password</param>
        /// <remarks>
        /// This method uses the NurCmdWriteTag to write the new password to the tag.
        /// Defaults 1 second timeout, so if the singulated tag is lost during this write operation an exception will raise.
        /// 
        /// Note! This operation just sets a new acccess kill to a tag without any notice if the new password 
        /// was successfully stored in the tag. To ensure this, the tag has to be checked with GetKillPassword()
        /// </remarks>
        public void SetKillPassword(uint passwd, bool secured, byte sBank, uint sAddress, byte[] sMask, uint newPasswd)
        {
            // The mask length is whole bytes of sMask.
            SetKillPassword(passwd, secured, sBank, sAddress, sMask.Length * 8, sMask, newPasswd);
        }

        /// <summary>
        /// Sets a new kill password to the given tag
        /// </summary>
        /// <param name="passwd">Access password of the tag</param>
        /// <param name="secured">Use secured communication</param>
        /// <param name="epc">EPC to identify the tag</param>
        /// <param name="newPasswd">New kill password</param>
        /// <remarks>
        /// This method uses the NurCmdWriteTag to write the new password to the tag.
        /// Defaults 1 second timeout, so if the singulated tag is lost 
        /// during this write operation an exception will raise.
        /// </remarks>
        public void SetKillPasswordByEPC(uint passwd, bool secured, byte[] epc, uint newPasswd)
        {
            // This goes through the byte-mask overload, so the mask length is epc.Length * 8, the
            // same as in the other ByEPC methods.
            SetKillPassword(passwd, secured, 1, NUR_DC_RXLF80k, epc, newPasswd);
        }


        /// <summary>
        /// Gets tag kill password
        /// </summary>
        /// <param name="passwd">Access password to secure communication, 0 for default.</param>
        /// <param name="secured">Use secured communication</param>
        /// <param name="sBank">Select mask (memory bank)</param>
        /// <param name="sAddress">Select mask (memory bank address)</param>
        /// <param name="sMaskBitLength">Select mask length in bits</param>
        /// <param name="sMask">Select mask</param>
        /// <returns>Returns the 32-bit password</returns>
        public uint GetKillPassword(uint passwd, bool secured, byte sBank, uint sAddress, Int32 sMaskBitLength, byte[] sMask)
        {
            // Reads 4 bytes from reserved bank 0 at word 0, which is the kill-password words.
            byte[] tmp = ReadSingulatedTag(passwd, 
                secured,
                sBank,
                sAddress,
                sMaskBitLength,
                sMask, 
                0, 
                0, 
                4 // 2 words
                );
            // The byte swap here mirrors the one in SetKillPassword.
            return SwapEndian(NurPacket.BytesToDword(tmp, 0));
        }

        /// <summary>
        /// Get kill password from tag
        /// </summary>
        /// <param name="passwd">Access password to secure communication, 0 for default.</param>
        /// <param name="secured">Use secured communication</param>
        /// <param name="epc">EPC identifying the tag</param>
        /// <returns>Returns the 32-bit password</returns>
        public uint GetKillPasswordByEPC(uint passwd, bool secured, byte[] epc)
        {
            // The tag is selected by its full EPC.
            return this.GetKillPassword(passwd, secured, 1, NUR_DC_RXLF80k, epc.Length * 8, epc);
        }

        //////////////////////////////////////////////////////////////////
        //
        // Locking
        //
        //

        /// <summary>
        /// Set tag memory as locked or permanently locked or unlocked.
        /// </summary>
        /// <param name="passwd">Tag access password</param>
        /// <param name="sBank">Select tag memory bank</param>
        /// <param name="sAddress">Select tag memory bank address</param>
        /// <param name="sMaskBitLength">Select tag memory bank mask length in bits</param>
        /// <param name="sMask">Select tag memory bank mask</param>
        /// <param name="memoryMask">Memory mask of the tag memory area</param>
        /// <param name="action">Action to be taken. See NUR_LOCK_xxxx</param>
        public void SetLock(uint passwd, byte sBank, uint sAddress, Int32 sMaskBitLength, byte[] sMask, uint memoryMask, uint action)
        {
            // The first argument true marks a secured lock that uses passwd. The last argument
            // false means the mask and action are not raw, so the command does the bit shifting
            // itself from memoryMask and action.
            var lockCmd = new NurCmdLock(
                true,
                passwd,
                sBank,
                sAddress,
                sMaskBitLength,
                sMask,
                memoryMask,
                action,
                false);
            // Permanent lock actions cannot be undone on the tag, so choose the action value with
            // care.
            lockCmd.Execute(this);
        }


        /// <summary>
        /// Set tag memory as locked or permanently locked or unlocked.
        /// </summary>
        /// <param name="passwd">Tag access password</param>
        /// <param name="sBank">Select tag memory bank</param>
        /// <param name="sAddress">Select tag memory bank address</param>
        /// <param name="sMask">Select tag memory bank mask</param>
        /// <param name="memoryMask">Memory mask of the tag memory area</param>
        /// <param name="action">Action to be taken. See NUR_LOCK_xxxx</param>
        public void SetLock(uint passwd, byte sBank, uint sAddress, byte[] sMask, uint memoryMask, uint action)
        {
            // The mask length is whole bytes of sMask.
            this.SetLock(passwd, sBank, sAddress, sMask.Length * 8, sMask, memoryMask, action);
        }

        /// <summary>
        /// Set tag memory as locked or permanently locked or unlocked (raw)
        /// 
        /// In raw lock version of SetLock the proper bits are not shifted automatically, but you need to take 
        /// care of shifting the raw lock data. This overload is to be used when a new protocol is implemented.
        /// </summary>
        /// <param name="passwd">Tag access password</param>
        /// <param name="sBank">Select tag memory bank</param>
        /// <param name="sAddress">Select tag memory bank address</param>
        /// <param name="sMask">Select tag memory bank mask</param>
        /// <param name="sMaskBitLength">Select tag memory bank mask bit length</param>
        /// <param name="lockMask">Lock mask (see UHF C1G2 Specification)</param>
        /// <param name="lockAction">Lock action (see UHF C1G2 Specification)</param>
        public void SetLockRaw(uint passwd, byte sBank, uint sAddress, Int32 sMaskBitLength, byte[] sMask, uint lockMask, uint lockAction)
        {
            // The last argument true sends lockMask and lockAction to the tag without shifting.
            // The caller must already have placed them in their protocol bit positions.
            var lockCmd = new NurCmdLock(
                true,
                passwd,
                sBank,
                sAddress,
                sMaskBitLength,
                sMask,
                lockMask,
                lockAction,
                true);
            // This runs the raw lock on the selected tag.
            lockCmd.Execute(this);
        }

        /// <summary>
        /// Set tag memory as locked or permanently locked or unlocked (raw)
        /// In raw lock version of SetLock the proper bits are not shifted automatically, but you need to take 
        /// care of shifting the raw lock data. This overload is to be used when a new protocol is implemented.
        /// </summary>
        /// <param name="passwd">Tag access password</param>
        /// <param name="sBank">Select tag memory bank</param>
        /// <param name="sAddress">Select tag memory bank address</param>
        /// <param name="sMask">Select tag memory bank mask</param>
        /// <param name="lockMask">Lock mask (see UHF C1G2 Specification)</param>
        /// <param name="lockAction">Lock action (see UHF C1G2 Specification)</param>
        public void SetLockRaw(uint passwd, byte sBank, uint sAddress, byte[] sMask, uint lockMask, uint lockAction)
        {
            // The mask length is whole bytes of sMask.
            this.SetLockRaw(passwd, sBank, sAddress, sMask.Length * 8, sMask, lockMask, lockAction);
        }

        /// <summary>
        /// Sets tag memory as locked or permanently locked or unlocked.
        /// </summary>
        /// <param name="passwd">Tag access password</param>
        /// <param name="epc">EPC used for addressing</param>
        /// <param name="memoryMask">Memory mask of the tag memory area</param>
        /// <param name="action">Action to be taken. See NUR_LOCK_xxxx</param>
        public void SetLockByEPC(uint passwd, byte[] epc, uint memoryMask, uint action)
        {
            // The tag is selected by its full EPC. The lock is secured and not raw.
            this.SetLock(passwd, 1, NUR_DC_RXLF80k, epc.Length * 8, epc, memoryMask, action);
        }

        /// <summary>
        /// Opens lock state from given memory area.
        /// </summary>
        /// <param name="sBank">Select tag memory bank</param>
        /// <param name="sAddress">Select tag memory bank address</param>
        /// <param name="sMask">Select tag memory bank mask</param>
        /// <param name="sMaskBitLength">Select tag memory bank mask length in bits</param>
        /// <param name="lockMask">Lock mask of the tag memory area</param>
        /// <param name="lockAction">Action to be taken. See NUR_LOCK_xxxx</param>
        public void OpenStateLock(byte sBank, uint sAddress, byte[] sMask, Int32 sMaskBitLength, uint lockMask, uint lockAction)
        {
            // The first argument false, with a password of 0, sends the lock without the secured
            // access step. The lock is not raw, so lockMask and lockAction are shifted by the
            // command.
            var lockCmd = new NurCmdLock(
                false,
                0,
                sBank,
                sAddress,
                sMaskBitLength,
                sMask,
                lockMask,
                lockAction,
                false);
            // This runs the open-state lock on the selected tag.
            lockCmd.Execute(this);
        }

        /// <summary>
        /// Opens lock state from given memory area.
        /// In raw lock version of OpenStateLock the proper bits are not shifted automatically, but you need to take care of 
        /// shifting the raw lock data. This overload is to be used when new protocol is implemented.
        /// </summary>
        /// <param name="sBank">Select tag memory bank</param>
        /// <param name="sAddress">Select tag memory bank address</param>
        /// <param name="sMask">Select tag memory bank mask</param>
        /// <param name="sMaskBitLength">Select tag memory bank mask length in bits</param>
        /// <param name="lockMask">Lock mask (see UHF C1G2 Specification)</param>
        /// <param name="lockAction">Lock action (see UHF C1G2 Specification)</param>
        public void OpenStateLockRaw(byte sBank, uint sAddress, byte[] sMask, Int32 sMaskBitLength, uint lockMask, uint lockAction)
        {
            // This is the same as OpenStateLock except that the last argument true sends the mask
            // and action without shifting.
            var lockCmd = new NurCmdLock(
                false,
                0,
                sBank,
                sAddress,
                sMaskBitLength,
                sMask,
                lockMask,
                lockAction,
                true);
            // This runs the raw open-state lock on the selected tag.
            lockCmd.Execute(this);
        }

        /// <summary>
        /// Opens lock state from given memory area.
        /// </summary>
        /// <param name="epc">EPC used for addressing</param>
        /// <param name="lockMask">Lock mask of the tag memory area</param>
        /// <param name="lockAction">Action to be taken. See NUR_LOCK_xxxx</param>
        public void OpenStateLockByEPC(byte[] epc, uint lockMask, uint lockAction)
        {
            // This is an open-state, non-raw lock that selects the tag by its full EPC. A null epc
            // throws here.
            var lockCmd = new NurCmdLock(
                false,
                0,
                1,
                NUR_DC_RXLF80k,
                epc.Length * 8,
                epc,
                lockMask,
                lockAction,
                false);
            lockCmd.Execute(this);
        }

        //////////////////////////////////////////////////////////////////
        //
        // Kill
        //
        //

        /// <summary>
        /// Kills a tag
        /// </summary>
        /// <param name="passwd">Tag access/kill password</param>
        /// <param name="sBank">Select mask (memory bank) for tag singulation</param>
        /// <param name="sAddress">Select mask (memory address) for tag singulation</param>
        /// <param name="sMaskBitLength">Select mask length in bits</param>
        /// <param name="sMask">Select mask</param>
        /// <remarks>This operation kills a tag with the given kill password.
        /// Note, that the given kill password must be the stored into tag's memory. This operation does not set a new kill password.
        /// </remarks>
        public void KillTag(uint passwd, byte sBank, uint sAddress, Int32 sMaskBitLength, byte[] sMask)
        {
            // passwd must be the kill password already stored on the tag. This method does not
            // write one. A killed tag stops responding, so selection by mask matters: an empty
            // mask can pick whichever tag answers first.
            var killCmd =
                new NurCmdKill(
                passwd,
                sBank,
                sAddress,
                sMaskBitLength,
                sMask);
            // This runs the kill on the selected tag.
            killCmd.Execute(this);
        }

        /// <summary>
        /// Kills a tag
        /// </summary>
        /// <param name="passwd">Tag access/kill password</param>
        /// <param name="epc">EPC to identify the tag to kill</param>
        /// <remarks>This operation kills a tag with the given kill password.
        /// Note, that the given kill password must be the stored into tag's memory. This operation does not set a new kill password.
        /// </remarks>
        public void KillTagByEPC(uint passwd, byte[] epc)
        {
            // The tag to kill is selected by its full EPC.
            KillTag(passwd, 1, NUR_DC_RXLF80k, epc.Length*8, epc);
        }


        /// <summary>
        /// Writes a new PC word and EPC starting at word 1 of bank 1, so the tag's stored EPC
        /// length matches the new EPC. The tag is picked by the select mask.
        /// </summary>
        public void WriteEPC(uint passwd, bool secured, byte sBank, uint sAddress, Int32 sMaskBitLength, byte[] sMask, byte[] epcBuffer)
        {
            // Calculate how many tag memory words are needed to store the epc. This is done by calculating how many words it would take
            // if length was given in words, and multiplying this count by 2 because one word is 2 bytes.
            var epcByteLength = 2 * (((epcBuffer.Length * 8) + 15) / 16);

            // Calculate PC value (tag error length in words is zero)
            int length = (epcByteLength / 2) << 11; 
            // buf holds 2 bytes of PC followed by the EPC rounded up to whole words. For a 12-byte
            // EPC: 96 bits gives 6 words, which is 12 bytes, so buf is 14 bytes. For a 5-byte EPC:
            // 40 bits gives 3 words, which is 6 bytes, so buf is 8 bytes and the final padding
            // byte stays zero.
            byte[] buf = new byte[epcByteLength + 2]; // PC word before EPC
            // The word count sits in the top five bits of the PC word. For 6 words, length is 6 <<
            // 11, which is 0x3000, so buf[0] is 0x30 and buf[1] is 0x00. Every other PC bit is
            // written as zero. The five-bit field holds at most 31 words, which is 62 bytes, and a
            // longer EPC spills into higher bits.
            buf[0] = (byte)(length >> 8);
            buf[1] = (byte)length;
            // Only epcBuffer.Length bytes are copied. Any padding byte added by the rounding stays
            // zero.
            Array.Copy(epcBuffer, 0, buf, 2, epcBuffer.Length);

            // Bank 1, word address 1, with length epcByteLength + 2, writes the PC word and the
            // EPC together in one command.
            var tw = new NurCmdWriteTag(passwd,
                secured,
                sBank,
                sAddress,
                sMaskBitLength,
                sMask,
                1,
                1,
                epcByteLength + 2,
                buf);

            // The new EPC replaces the one the select mask matched, so a ByEPC caller must use the
            // new EPC for any later selection.
            tw.Execute(this);
        }

        /// <summary>
        /// Write EPC data of the tag
        /// </summary>
        /// <param name="passwd">Access password</param>
        /// <param name="currentEpcBuffer">EPC used for addressing</param>
        /// <param name="secured">Use secured communication</param>
        /// <param name="newEpcBuffer">New EPC to be written to the tag</param>
        public void WriteEPCByEPC(uint passwd, bool secured, byte[] currentEpcBuffer, byte[] newEpcBuffer)
        {
            // The tag is selected by its current full EPC, and newEpcBuffer is then written
            // through WriteEPC.
            this.WriteEPC(passwd, secured, 1, NUR_DC_RXLF80k, currentEpcBuffer.Length * 8, currentEpcBuffer, newEpcBuffer);

        }



        /// <summary>
        /// This is the hex-string form of WriteEPCByEPC. Both strings are converted to bytes with
        /// HexStringToBin before use.
        /// </summary>
        public void WriteEPCByEPC(uint passwd, bool secured, string currentEpcBuffer, string newEpcBuffer)
        {
            // b1 is the current EPC used to select the tag.
            var b1 = HexStringToBin(currentEpcBuffer);
            // b2 is the new EPC that is written.
            var b2 = HexStringToBin(newEpcBuffer);
            // The tag is selected by b1 in bank 1 at NUR_DC_RXLF80k.
            this.WriteEPC(passwd, secured, 1, NUR_DC_RXLF80k, b1.Length * 8, b1, b2);

        }
        //////////////////////////////////////////////////////////////////
        //
        // Monza 2 specific commands
        //
        //

        /// <summary>
        /// Set Read Protect single access for NXP Monza 2 tag
        /// </summary>
        /// <param name="passwd">Tag access password</param>
        /// <param name="sBank">Select tag memory bank</param>
        /// <param name="sAddress">Select tag memory bank address</param>
        /// <param name="sMaskBitLength">Select tag memory bank mask bit length</param>
        /// <param name="sMask">Select tag memory bank mask</param>
        public void NXPSetReadProtect(uint passwd, byte sBank, uint sAddress, Int32 sMaskBitLength, byte[] sMask)
        {
            // The argument true sets Read Protect. NXPResetReadProtect sends the same command with
            // false.
            var cmd = new NurCmdNxpReadProtect(
                passwd,
                true,
                sBank,
                sAddress,
                sMaskBitLength,
                sMask
                );
            // This runs the Read Protect set on the selected tag.
            cmd.Execute(this);
        }

        /// <summary>
        /// Reset Read Protect single access for NXP Monza 2 tag
        /// </summary>
        /// <param name="passwd">Tag access password</param>
        /// <param name="sBank">Select tag memory bank</param>
        /// <param name="sAddress">Select tag memory bank address</param>
        /// <param name="sMaskBitLength">Select tag memory bank mask bit length</param>
        /// <param name="sMask">Select tag memory bank mask</param>
        public void NXPResetReadProtect(uint passwd, byte sBank, uint sAddress, Int32 sMaskBitLength, byte[] sMask)
        {
            // The argument false clears Read Protect.
            var cmd = new NurCmdNxpReadProtect(
                passwd,
                false,
                sBank,
                sAddress,
                sMaskBitLength,
                sMask
                );
            // This runs the Read Protect reset on the selected tag.
            cmd.Execute(this);
        }

        /// <summary>
        /// EAS = Electronic article surveillance.
        /// Set EAS flag to NXP Monza 2 tag so it goes to alarm. Multi access.
        /// </summary>
        /// <param name="passwd">Tag access password</param>
        /// <param name="sBank">Select tag memory bank</param>
        /// <param name="sAddress">Select tag memory bank address</param>
        /// <param name="sMaskBitLength">Select tag memory bank mask bit length</param>
        /// <param name="sMask">Select tag memory bank mask</param>
        public void NXPSetEAS(uint passwd, byte sBank, uint sAddress, Int32 sMaskBitLength, byte[] sMask)
        {
            // The argument true sets the EAS flag.
            var cmd = new NurCmdNxpEas(
                passwd,
                true,
                sBank,
                sAddress,
                sMaskBitLength,
                sMask
                );
            // This runs the EAS set on the tags that match the mask.
            cmd.Execute(this);
        }

        /// <summary>
        /// EAS = Electronic article surveillance.
        /// Reset EAS flag of NXP Monza 2 tag. Multi access.
        /// </summary>
        /// <param name="passwd">Tag access password</param>
        /// <param name="sBank">Select tag memory bank</param>
        /// <param name="sAddress">Select tag memory bank address</param>
        /// <param name="sMaskBitLength">Select tag memory bank mask bit length</param>
        /// <param name="sMask">Select tag memory bank mask</param>
        public void NXPResetEAS(uint passwd, byte sBank, uint sAddress, Int32 sMaskBitLength, byte[] sMask)
        {
            // The argument false clears the EAS flag.
            var cmd = new NurCmdNxpEas(
                passwd,
                false,
                sBank,
                sAddress,
                sMaskBitLength,
                sMask
                );
            // This runs the EAS reset on the tags that match the mask.
            cmd.Execute(this);
        }

        /// <summary>
        /// Detect EAS alarm of the NXP Monza 2 tag. Multi access.
        /// </summary>
        /// <returns>True if an alarm was detected, otherwise false.</returns>
        public bool NXPAlarm()
        {
            // This is a single alarm check. The constructor takes no argument, unlike the stream
            // start and stop below.
            var cmd = new NurCmdNxpEasAlarm();
            // Any exception from Execute is caught, and the method returns false. "No alarm"
            // therefore cannot be told apart from a failed command.
            try
            {
                cmd.Execute(this);
                // Only status 0 counts as an alarm. Any other status returns false.
                if (cmd.GetStatus() == 0)
                    return true;
            }
            catch
            {

            }
            // This return is reached when no alarm was seen or when the command threw.
            return false;
        }


        /// <summary>
        /// Starts EAS Alarm Stream
        /// Starts streaming mode for NXP EAS Alarm
        /// </summary>
        public void NXPStartAlarmStream()
        {
            // true starts the EAS alarm stream.
            var cmd = new NurCmdNxpEasAlarm(true);
            cmd.Execute(this);
        }

        /// <summary>
        /// Stops EAS alarm stream mode
        /// </summary>
        public void NXPStopAlarmStream()
        {
            // false stops the EAS alarm stream.
            var cmd = new NurCmdNxpEasAlarm(false);
            cmd.Execute(this);
        }

        /// <summary>
        /// Check if EAS Alarm stream mode is running.
        /// </summary>
        /// <returns>True if EAS stream mode is running.</returns>
        public bool IsNXPAlarmStreamRunning()
        {
            // This returns the stored flag. It does not query the reader.
            return mNxpAlarmStreamRunning;
        }


        /// <summary>
        /// Monza 4 QT flags write
        /// </summary>
        /// <param name="reduce">Reduce flag</param>
        /// <param name="pubmem">Public flag.</param>
        /// <param name="passwd">Access password</param>
        /// <param name="sMask">Select mask used for addressing</param>
        public void Monza4QTWrite(uint passwd, bool reduce, bool pubmem, byte sBank, uint sAddress, Int32 sMaskBitLength, byte[] sMask)
        {
            // The write form of the command carries the reduce and pubmem flags.
            var cmd = new NurCmdMz4Qt(passwd, reduce, pubmem, sBank, sAddress, sMaskBitLength, sMask);
            cmd.Execute(this);
        }

        /// <summary>
        /// Monza 4 QT flags read
        /// </summary>
        /// <param name="reduce">Reduce flag</param>
        /// <param name="pubmem">Public flag.</param>
        /// <param name="passwd">Access password</param>
        /// <param name="sMask">Select mask used for addressing</param>
        public void Monza4QTRead(uint passwd, ref bool reduce, ref bool pubmem, byte sBank, uint sAddress, Int32 sMaskBitLength, byte[] sMask)
        {
            // The read form of the command takes no flags. They are taken from its response after
            // Execute.
            var cmd = new NurCmdMz4Qt(passwd, sBank, sAddress, sMaskBitLength, sMask);
            cmd.Execute(this);
            // Each flag is read from a separate GetResponse call on the same executed command.
            pubmem = cmd.GetResponse().publicMemory;
            reduce = cmd.GetResponse().reduce;
        }

        //////////////////////////////////////////////////////////////////
        //
        // Tag Inventory and reset
        //
        //

        /// <summary>
        /// Reset Tag to Target
        /// Changes singulated tags' inventory flag to tag Target. Use InverseTargetSingulated() 
        /// to reset tags' target to A the next inventory round.
        /// This function is typically used in scenario where few different tags are singulated and instead of keeping track of those, 
        /// you simply toggle the tag target to A or B.
        /// </summary>
        /// <param name="session">Inventory session</param>
        /// <param name="targetIsA">True for A, false for B</param>
        public void ResetToTarget(Int32 session, bool targetIsA)
        {
            // This changes the inventory target flag, A or B, of the tags in the given session.
            var cmd = new NurCmdResetTarget(session, targetIsA);
            cmd.Execute(this);
        }

        //////////////////////////////////////////////////////////////////
        //
        // Custom Write
        //
        //

        /// <summary>
        /// Custom write a tag
        /// </summary>
        /// <param name="wrCmd">Opcode of the custom write command (up to 8 bits)</param>
        /// <param name="cmdBits">How many bits the command byte takes</param>
        /// <param name="wrBank">Write memory bank</param>
        /// <param name="bankBits">How many bits the bank byte takes</param>
        /// <param name="passwd">Single word access password (for access memories)</param>
        /// <param name="secured">Use secured protocol</param>
        /// <param name="sBank">Select (mask) memory bank</param>
        /// <param name="sAddress">Select (mask) memory bank address</param>
        /// <param name="sMaskBitLength">Select mask length in bits</param>
        /// <param name="sMask">Select (mask) byte array buffer</param>
        /// <param name="wrAddress">Write tag address</param>
        /// <param name="wrBuffer">Write buffer byte array</param>
        /// <param name="wrBufferPos">Write buffer pointer</param>
        /// <param name="wrBufferLen">Write buffer length</param>
        public void CustomWriteSingulatedTag(uint wrCmd, byte cmdBits,
            uint wrBank, byte bankBits, uint passwd, bool secured,
            byte sBank, uint sAddress, Int32 sMaskBitLength, byte[] sMask,
            uint wrAddress, byte[] wrBuffer, Int32 wrBufferPos, Int32 wrBufferLen)
        {
            // A nonzero wrBufferPos copies the wrBufferLen bytes that start there. Otherwise the
            // caller's array is passed, limited to wrBufferLen. wrBuffer is not checked for null
            // in this method.
            byte[] buf;
            if (wrBufferPos != 0)
            {
                buf = new byte[wrBufferLen];
                Array.Copy(wrBuffer, wrBufferPos, buf, 0, wrBufferLen);
            }
            else
                buf = wrBuffer;

            // The opcode and both bit counts are widened to Int32. The bank is narrowed to byte,
            // so a wrBank above 255 keeps only its low eight bits.
            var cw = new NurCmdCustomWriteTag(
                (Int32)wrCmd, (Int32)cmdBits, (byte)wrBank, (Int32)bankBits, passwd, secured,
                sBank, sAddress, sMaskBitLength, sMask, wrAddress, wrBufferLen, buf);
            // This runs the custom write on the tag picked by the select mask.
            cw.Execute(this);
        }

        /// <summary>
        /// This overload writes the whole wrBuffer from offset 0 with an explicit mask bit length.
        /// </summary>
        public void CustomWriteSingulatedTag(uint wrCmd, byte cmdBits,
            uint wrBank, byte bankBits, uint passwd, bool secured,
            byte sBank, uint sAddress, Int32 sMaskBitLength, byte[] sMask,
            uint wrAddress, byte[] wrBuffer)
        {
            // A null wrBuffer throws a NullReferenceException on .Length here.
            CustomWriteSingulatedTag(wrCmd, cmdBits, wrBank, bankBits, passwd, secured, sBank, sAddress, sMaskBitLength, sMask, wrAddress, wrBuffer, 0, wrBuffer.Length);
        }

        /// <summary>
        /// Custom write a tag
        /// </summary>
        /// <param name="wrCmd">Opcode of the custom write command (up to 8 bits)</param>
        /// <param name="cmdBits">How many bits the command byte takes</param>
        /// <param name="wrBank">Write memory bank</param>
        /// <param name="bankBits">Bits used to indicate the memory bank</param>
        /// <param name="passwd">Single word access password (for access memories)</param>
        /// <param name="secured">Use secured protocol</param>
        /// <param name="sBank">Select (mask) memory bank</param>
        /// <param name="sAddress">Select (mask) memory bank address</param>
        /// <param name="sMask">Select (mask) byte array buffer</param>
        /// <param name="wrAddress">Write tag address</param>
        /// <param name="wrBuffer">Write buffer byte array</param>
        public void CustomWriteSingulatedTag(uint wrCmd, byte cmdBits,
            uint wrBank, byte bankBits, uint passwd, bool secured,
            byte sBank, uint sAddress, byte[] sMask,
            uint wrAddress, byte[] wrBuffer)
        {
            // The mask length is whole bytes of sMask.
            CustomWriteSingulatedTag(wrCmd, cmdBits, wrBank, bankBits, passwd, secured, sBank, sAddress, sMask.Length * 8, sMask, wrAddress, wrBuffer);
        }

        /// <summary>
        /// Custom write a tag
        /// </summary>
        /// <param name="wrCmd">Opcode of the custom write command (up to 8 bits)</param>
        /// <param name="cmdBits">How many bits the command byte takes</param>
        /// <param name="wrBank">Write memory bank</param>
        /// <param name="bankBits">Bits used to indicate the memory bank</param>
        /// <param name="passwd">Single word access password (for access memories)</param>
        /// <param name="secured">Use secured protocol</param>
        /// <param name="wrAddress">Write tag address</param>
        /// <param name="wrBuffer">Write buffer byte array</param>
        /// <param name="wrBufferPos">Write buffer pointer</param>
        /// <param name="wrBufferLen">Write buffer length</param>
        public void CustomWriteTag(uint wrCmd, byte cmdBits,
            uint wrBank, byte bankBits, uint passwd, bool secured,
            uint wrAddress, byte[] wrBuffer, Int32 wrBufferPos, Int32 wrBufferLen)
        {
            // The buffer is trimmed here. The call below then passes position 0 so the copy is not
            // made a second time.
            byte[] buf;
            if (wrBufferPos != 0)
            {
                buf = new byte[wrBufferLen];
                Array.Copy(wrBuffer, wrBufferPos, buf, 0, wrBufferLen);
            }
            else
                buf = wrBuffer;

            // A select bank, address and bit length of 0 with a null mask mean no selection, so
            // the first tag that answers is written.
            CustomWriteSingulatedTag(wrCmd, cmdBits, wrBank, bankBits, passwd, secured, 0, 0, 0, null, wrAddress, buf, 0, wrBufferLen);
        }

        /// <summary>
        /// Custom write a tag
        /// </summary>
        /// <param name="wrCmd">Opcode of the custom write command (up to 8 bits)</param>
        /// <param name="cmdBits">How many bits the command byte takes</param>
        /// <param name="wrBank">Write memory bank</param>
        /// <param name="bankBits">Bits used to indicate the memory bank</param>
        /// <param name="passwd">Single word access password (for access memories)</param>
        /// <param name="secured">Use secured protocol</param>
        /// <param name="wrAddress">Write tag address</param>
        /// <param name="wrBuffer">Write buffer byte array</param>
        public void CustomWriteTag(uint wrCmd, byte cmdBits,
            uint wrBank, byte bankBits, uint passwd, bool secured,
            uint wrAddress, byte[] wrBuffer)
        {
            // The whole wrBuffer is written from offset 0.
            CustomWriteTag(wrCmd, cmdBits, wrBank, bankBits, passwd, secured, wrAddress, wrBuffer, 0, wrBuffer.Length);
        }

        /// <summary>
        /// Custom write a tag
        /// </summary>
        /// <param name="wrCmd">Opcode of the custom write command (up to 8 bits)</param>
        /// <param name="cmdBits">How many bits the command byte takes</param>
        /// <param name="wrBank">Write memory bank</param>
        /// <param name="bankBits">Bits used to indicate the memory bank</param>
        /// <param name="passwd">Single word access password (for access memories)</param>
        /// <param name="secured">Use secured protocol</param>
        /// <param name="epc">EPC identifying the tag to write</param>
        /// <param name="wrAddress">Write tag address</param>
        /// <param name="wrBuffer">Write buffer byte array</param>
        /// <param name="wrBufferPos">Write buffer pointer</param>
        /// <param name="wrBufferLen">Write buffer length</param>
        public void CustomWriteTagByEPC(uint wrCmd, byte cmdBits,
            uint wrBank, byte bankBits, uint passwd, bool secured,
            byte[] epc, uint wrAddress, byte[] wrBuffer, Int32 wrBufferPos, Int32 wrBufferLen)
        {
            // The buffer is trimmed here. The call below passes position 0.
            byte[] buf;
            if (wrBufferPos != 0)
            {
                buf = new byte[wrBufferLen];
                Array.Copy(wrBuffer, wrBufferPos, buf, 0, wrBufferLen);
            }
            else
                buf = wrBuffer;

            // The tag is selected by its full EPC in bank 1 at NUR_DC_RXLF80k.
            CustomWriteSingulatedTag(wrCmd, cmdBits, wrBank, bankBits, passwd, secured, 1, NUR_DC_RXLF80k, epc.Length * 8, epc, wrAddress, buf, 0, wrBufferLen);
        }
        /// <summary>
        /// Custom write a tag
        /// </summary>
        /// <param name="wrCmd">Opcode of the custom write command (up to 8 bits)</param>
        /// <param name="cmdBits">How many bits the command byte takes</param>
        /// <param name="wrBank">Write memory bank</param>
        /// <param name="bankBits">Bits used to indicate the memory bank</param>
        /// <param name="passwd">Single word access password (for access memories)</param>
        /// <param name="secured">Use secured protocol</param>
        /// <param name="epc">EPC identifying the tag to write</param>
        /// <param name="wrAddress">Write tag address</param>
        /// <param name="wrBuffer">Write buffer byte array</param>
        public void CustomWriteTagByEPC(uint wrCmd, byte cmdBits,
            uint wrBank, byte bankBits, uint passwd, bool secured,
            byte[] epc, uint wrAddress, byte[] wrBuffer)
        {
            // The whole wrBuffer is written from offset 0.
            CustomWriteTagByEPC(wrCmd, cmdBits, wrBank, bankBits, passwd, secured, epc, wrAddress, wrBuffer, 0, wrBuffer.Length);
        }

        //////////////////////////////////////////////////////////////////
        //
        // Custom Exchange
        //
        //

        /// <summary>
        /// Custom exchange tag singulated
        /// </summary>
        /// <param name="passwd">Access password</param>
        /// <param name="secured">Use secured communication </param>
        /// <param name="sBank">Select mask (memory bank)</param>
        /// <param name="sAddress">Select mask (memory bank address)</param>
        /// <param name="sMaskBitLength">Select mask length in bits</param>
        /// <param name="sMask">Select mask</param>
        public CustomExchangeResponse CustomExchangeSingulated(uint passwd, bool secured, byte sBank, uint sAddress, Int32 sMaskBitLength, byte[] sMask, CustomExchangeParams cxcParams)
        {
            // cxcParams is passed on as it is. None of the length checks in the expanded overload
            // are made here.
            var cmd = new NurCmdCustomExchange(
                passwd,
                secured,
                sBank,
                sAddress,
                sMaskBitLength,
                sMask,
                cxcParams);
            // This runs the exchange on the tag picked by the select mask.
            cmd.Execute(this);
            // The response holds whatever the tag returned under the given exchange parameters.
            return cmd.GetResponse();
        }

        /// <summary>
        /// Custom exchange tag singulated
        /// </summary>
        /// <param name="passwd">Access password</param>
        /// <param name="secured">Use secured communication </param>
        /// <param name="sBank">Select mask (memory bank)</param>
        /// <param name="sAddress">Select mask (memory bank address)</param>
        /// <param name="sMaskBitLength">Select mask length in bits</param>
        /// <param name="sMask">Select mask</param>
        public CustomExchangeResponse CustomExchangeSingulated(uint passwd, bool secured, byte sBank, uint sAddress, Int32 sMaskBitLength, byte[] sMask, 
            UInt16 txLen,
            UInt16 rxLen,
            UInt32 rxTimeout,
            bool asWrite, bool appendHandle, bool xorRN16, bool txOnly, bool noTxCRC, bool noRxCRC, bool txCRC5, bool rxLenUnk, bool rxStripHandle,
            byte[] bitBuffer)
        {
            // The parameters are built from the individual arguments below.
            var cxcParams = new CustomExchangeParams();
            // bitBuffer.Length * 8 must be 1024 bits or fewer, which is at most 128 bytes, because
            // it is copied into a 128-byte array. txLen must be nonzero, and the buffer must be
            // non-null and non-empty. txLen itself is not compared with the buffer size here.
            if (txLen == 0 || bitBuffer == null || bitBuffer.Length == 0 || (bitBuffer.Length * 8) > 1024)
                throw new NurApiInvalidParameterException("CustomExchangeSingulated, TX length / bit buffer error.", "CustomExchangeSingulated");

            // txLen is a count in bits, as the 1024-bit limit above implies.
            cxcParams.txLen = txLen;
            cxcParams.rxLen = rxLen;
            cxcParams.rxTimeout = rxTimeout;
            // Each flag is stored as 1 or 0 in a uint field of the parameters.
            cxcParams.asWrite = asWrite ? 1U : 0U;
            cxcParams.appendHandle = appendHandle ? 1U : 0U;
            cxcParams.xorRN16 = xorRN16 ? 1U : 0U;
            cxcParams.txOnly = txOnly ? 1U : 0U;
            cxcParams.noTxCRC = noTxCRC ? 1U : 0U;
            cxcParams.noRxCRC = noRxCRC ? 1U : 0U;
            cxcParams.txCRC5 = txCRC5 ? 1U : 0U;
            cxcParams.rxLenUnknown = rxLenUnk ? 1U : 0U;
            cxcParams.rxStripHandle = rxStripHandle ? 1U : 0U;
            // The buffer is always 128 bytes. The caller's bits are copied to its start, and the
            // rest stays zero.
            cxcParams.bitBuffer = new byte[128];
            // This copy cannot overflow, because the check above limits bitBuffer to 128 bytes.
            bitBuffer.CopyTo(cxcParams.bitBuffer, 0);

            // This is the same singulated exchange as the overload that takes a prebuilt
            // cxcParams.
            var cmd = new NurCmdCustomExchange(
                passwd,
                secured,
                sBank,
                sAddress,
                sMaskBitLength,
                sMask,
                cxcParams);
            // This runs the exchange on the selected tag.
            cmd.Execute(this);
            // This returns the exchange response.
            return cmd.GetResponse();
        }


        /// <summary>
        /// The tag is selected by its full EPC. cxcParams is passed without checks.
        /// </summary>
        public CustomExchangeResponse CustomExchangeByEPC(uint passwd, bool secured, byte[] epc, CustomExchangeParams cxcParams)
        {
            // The selection uses bank 1 at NUR_DC_RXLF80k with an epc.Length * 8 bit mask.
            var cmd = new NurCmdCustomExchange(
                passwd,
                secured,
                1,
                NUR_DC_RXLF80k,
                epc.Length * 8,
                epc,
                cxcParams);
            // This runs the exchange on the tag that has this EPC.
            cmd.Execute(this);
            // This returns the exchange response.
            return cmd.GetResponse();
        }
        /// <summary>
        /// Custom exchange tag with EPC
        /// </summary>
        /// <param name="passwd">Access password</param>
        /// <param name="epc">EPC buffer to select tag</param>
        /// <param name="secured">Use secured communication</param>
        public CustomExchangeResponse CustomExchangeByEPC(uint passwd, bool secured, byte[] epc,
            UInt16 txLen,
            UInt16 rxLen,
            UInt32 rxTimeout,
            bool asWrite, bool appendHandle, bool xorRN16, bool txOnly, bool noTxCRC, bool noRxCRC, bool txCRC5, bool rxLenUnk, bool rxStripHandle,
            byte[] bitBuffer)
        {
            // The parameters are built from the individual arguments below.
            var cxcParams = new CustomExchangeParams();
            // The same limits apply as in CustomExchangeSingulated: txLen nonzero, and a bit
            // buffer of 1 to 128 bytes. The exception text names CustomExchangeSingulated, but the
            // method argument identifies CustomExchangeByEPC.
            if (txLen == 0 || bitBuffer == null || bitBuffer.Length == 0 || (bitBuffer.Length * 8) > 1024)
                throw new NurApiInvalidParameterException("CustomExchangeSingulated, TX length / bit buffer error.", "CustomExchangeByEPC");

            // The parameter fields are filled in the same way as in the singulated overload.
            cxcParams.txLen = txLen;
            cxcParams.rxLen = rxLen;
            cxcParams.rxTimeout = rxTimeout;
            cxcParams.asWrite = asWrite ? 1U : 0U;
            cxcParams.appendHandle = appendHandle ? 1U : 0U;
            cxcParams.xorRN16 = xorRN16 ? 1U : 0U;
            cxcParams.txOnly = txOnly ? 1U : 0U;
            cxcParams.noTxCRC = noTxCRC ? 1U : 0U;
            cxcParams.noRxCRC = noRxCRC ? 1U : 0U;
            cxcParams.txCRC5 = txCRC5 ? 1U : 0U;
            cxcParams.rxLenUnknown = rxLenUnk ? 1U : 0U;
            cxcParams.rxStripHandle = rxStripHandle ? 1U : 0U;
            // The buffer is always 128 bytes, zero-padded after the caller's bits.
            cxcParams.bitBuffer = new byte[128];
            // This copy fits because of the length check above.
            bitBuffer.CopyTo(cxcParams.bitBuffer, 0);

            // The tag is selected by its full EPC.
            var cmd = new NurCmdCustomExchange(
                passwd,
                secured,
                1,
                NUR_DC_RXLF80k,
                epc.Length * 8,
                epc,
                cxcParams);
            // This runs the exchange on the tag that has this EPC.
            cmd.Execute(this);
            // This returns the exchange response.
            return cmd.GetResponse();
        }

        /// <summary>
        /// Custom Exchange
        /// </summary>
        /// <param name="passwd">Access password</param>
        /// <param name="secured">Use secured communication</param>
        public CustomExchangeResponse CustomExchange(uint passwd, bool secured, CustomExchangeParams cxcParams)
        {
            // This constructor takes no select arguments, so the exchange acts on whichever tag
            // answers first.
            var cmd = new NurCmdCustomExchange(
                passwd,
                secured,
                cxcParams);
            // This runs the exchange without selecting a tag.
            cmd.Execute(this);
            // This returns the exchange response.
            return cmd.GetResponse();
        }
        /// <summary>
        /// Custom Exchange
        /// </summary>
        /// <param name="passwd">Access password</param>
        /// <param name="secured">Use secured communication</param>
        public CustomExchangeResponse CustomExchange(uint passwd, bool secured,
            UInt16 txLen,
            UInt16 rxLen,
            UInt32 rxTimeout,
            bool asWrite, bool appendHandle, bool xorRN16, bool txOnly, bool noTxCRC, bool noRxCRC, bool txCRC5, bool rxLenUnk, bool rxStripHandle,
            byte[] bitBuffer)
        {
            // The parameters are built from the individual arguments below.
            var cxcParams = new CustomExchangeParams();
            // The limits are the same: txLen nonzero, and a bit buffer of 1 to 128 bytes.
            if (txLen == 0 || bitBuffer == null || bitBuffer.Length == 0 || (bitBuffer.Length * 8) > 1024)
                throw new NurApiInvalidParameterException("CustomExchange, TX length / bit buffer error.", "CustomExchange");

            // The parameter fields are filled in the same way as in the other expanded overloads.
            cxcParams.txLen = txLen;
            cxcParams.rxLen = rxLen;
            cxcParams.rxTimeout = rxTimeout;
            cxcParams.asWrite = asWrite ? 1U : 0U;
            cxcParams.appendHandle = appendHandle ? 1U : 0U;
            cxcParams.xorRN16 = xorRN16 ? 1U : 0U;
            cxcParams.txOnly = txOnly ? 1U : 0U;
            cxcParams.noTxCRC = noTxCRC ? 1U : 0U;
            cxcParams.noRxCRC = noRxCRC ? 1U : 0U;
            cxcParams.txCRC5 = txCRC5 ? 1U : 0U;
            cxcParams.rxLenUnknown = rxLenUnk ? 1U : 0U;
            cxcParams.rxStripHandle = rxStripHandle ? 1U : 0U;
            // The buffer is a fixed 128 bytes, zero-padded.
            cxcParams.bitBuffer = new byte[128];
            // This copy fits because of the length check above.
            bitBuffer.CopyTo(cxcParams.bitBuffer, 0);

            // The exchange is sent without selecting a tag.
            var cmd = new NurCmdCustomExchange(
                passwd,
                secured,
                cxcParams);
            // This runs the exchange.
            cmd.Execute(this);
            // This returns the exchange response.
            return cmd.GetResponse();
        }

        //////////////////////////////////////////////////////////////////
        //
        // Erase singulated tag
        //
        //

        /// <summary>
        /// Erase singulated tag
        /// </summary>
        /// <param name="passwd">Access password</param>
        /// <param name="secured">Use secured communication</param>
        /// <param name="sBank">Select tag memory bank</param>
        /// <param name="sAddress">Select tag memory bank address</param>
        /// <param name="sMaskBitLength">Select tag memory bank mask bit length</param>
        /// <param name="sMask">Select tag memory bank mask</param>
        /// <param name="erBank">Tag memory bank for erasing</param>
        /// <param name="erAddress">Tag memory bank erase word address</param>
        /// <param name="erWordCount">How many words to erase</param>
        public void EraseSingulatedTag(uint passwd, bool secured, byte sBank, uint sAddress, Int32 sMaskBitLength, byte[] sMask, byte erBank, uint erAddress, byte erWordCount)
        {
            // erWordCount is a byte, so at most 255 words can be erased in one call. erAddress is
            // a word address.
            var cmd = new NurCmdBlockErase(
                passwd,
                secured,
                sBank,
                sAddress,
                sMaskBitLength,
                sMask,
                erBank,
                erAddress,
                erWordCount);
            // This runs the erase on the tag picked by the select mask.
            cmd.Execute(this);
        }

        /// <summary>
        /// Erase singulated tag
        /// </summary>
        /// <param name="passwd">Access password</param>
        /// <param name="secured">Use secured communication</param>
        /// <param name="epc">EPC to identify the tag</param>
        /// <param name="erBank">Tag memory bank for erasing</param>
        /// <param name="erAddress">Tag memory bank erase word address</param>
        /// <param name="erWordCount">How many words to erase</param>
        public void EraseTagByEPC(uint passwd, bool secured, byte[] epc, byte erBank, uint erAddress, byte erWordCount)
        {
            // The tag to erase is selected by its full EPC.
            this.EraseSingulatedTag(passwd, secured, 1, NUR_DC_RXLF80k, epc.Length * 8, epc, erBank, erAddress, erWordCount);
        }

        /// <summary>
        /// Block Write word on singulated tag
        /// </summary>
        /// <param name="passwd">Access password</param>
        /// <param name="secured">Use secured communication</param>
        /// <param name="sBank">Select tag memory bank</param>
        /// <param name="sAddress">Select tag memory bank address</param>
        /// <param name="sMaskBitLength">Select tag memory bank mask length in bits</param>
        /// <param name="sMask">Select tag memory bank mask</param>
        /// <param name="wrBank">Tag memory bank for writing</param>
        /// <param name="wrAddress">Tag memory bank address</param>
        /// <param name="wrBuffer">Write buffer</param>
        /// <param name="wrBufferLen">Write buffer length</param>
        /// <param name="blSize">Block size</param>
        public void BlockWriteSingulatedTag(uint passwd, bool secured, byte sBank, uint sAddress, Int32 sMaskBitLength, byte[] sMask, byte wrBank, uint wrAddress, byte[] wrBuffer, Int32 wrBufferLen, byte blSize)
        {
            // wrBuffer is passed without a copy or a null check. wrBufferLen sets how many bytes
            // are written, and blSize is passed on as given.
            var cmd = new NurCmdBlockWriteEx(
                passwd,
                secured,
                sBank,
                sAddress,
                sMaskBitLength,
                sMask,
                wrBank,
                wrAddress,
                wrBufferLen,
                wrBuffer,
                blSize
                );
            // This runs the block write on the selected tag.
            cmd.Execute(this);
        }

        /// <summary>
        /// BlockWrite singulated tag
        /// </summary>
        /// <param name="passwd">Access password</param>
        /// <param name="secured">Use secured communication</param>
        /// <param name="sBank">Select tag memory bank</param>
        /// <param name="sAddress">Select tag memory bank address</param>
        /// <param name="sMask">Select tag memory bank mask</param>
        /// <param name="wrBank">Tag memory bank for writing</param>
        /// <param name="wrAddress">Tag memory bank address</param>
        /// <param name="wrBuffer">Write buffer</param>
        /// <param name="blSize">Block size</param>
        public void BlockWriteSingulatedTag(uint passwd, bool secured, byte sBank, uint sAddress, byte[] sMask, byte wrBank, uint wrAddress, byte[] wrBuffer, byte blSize)
        {
            // The mask length and the data length are both taken from the full arrays.
            this.BlockWriteSingulatedTag(passwd, secured, sBank, sAddress, sMask.Length * 8, sMask, wrBank, wrAddress, wrBuffer, wrBuffer.Length, blSize);
        }

        /// <summary>
        /// BlockWrite singulated tag
        /// </summary>
        /// <param name="passwd">Access password</param>
        /// <param name="secured">Use secured communication</param>
        /// <param name="epcBuffer">Select tag</param>
        /// <param name="wrBank">Tag memory bank for writing</param>
        /// <param name="wrAddress">Tag memory bank address</param>
        /// <param name="wrBuffer">Write buffer</param>
        /// <param name="blSize">Block size</param>
        public void BlockWriteByEPC(uint passwd, bool secured, byte[] epcBuffer, byte wrBank, uint wrAddress, byte[] wrBuffer, byte blSize)
        {
            // The tag is selected by its full EPC, and the whole wrBuffer is written.
            this.BlockWriteSingulatedTag(passwd, secured, 1, NUR_DC_RXLF80k, epcBuffer.Length * 8, epcBuffer, wrBank, wrAddress, wrBuffer, wrBuffer.Length, blSize);
        }

        /// <summary>
        /// BlockWrite singulated tag
        /// </summary>
        /// <param name="passwd">Access password</param>
        /// <param name="secured">Use secured communication</param>
        /// <param name="wrBank">Tag memory bank for writing</param>
        /// <param name="wrAddress">Tag memory bank address</param>
        /// <param name="wrBuffer">Write buffer</param>
        /// <param name="blSize">Block size</param>
        public void BlockWriteTag(uint passwd, bool secured, byte wrBank, uint wrAddress, byte[] wrBuffer, byte blSize)
        {
            // Zero select values with a null mask write to whichever tag answers first.
            this.BlockWriteSingulatedTag(passwd, secured, 0, 0, 0, null, wrBank, wrAddress, wrBuffer, wrBuffer.Length, blSize);
        }

        /// <summary>
        /// Read a tag permalock status
        /// If multiple tags are in field, this operations works on a tag that singulates first.
        /// </summary>
        /// <param name="password">acccess password to tag</param>
        /// <param name="secured">Use secured communication</param>
        /// <param name="bank">read bank select (user, TID or EPC) </param>
        /// <param name="addr">read block address of the tag (in blocks)</param>
        /// <param name="range">number of blocks to read</param>
        public ushort[] ReadPermalock(uint password, bool secured, uint bank, uint addr, uint range)
        {				
            // No select mask is used, so the permalock status comes from the first tag that
            // answers. addr and range are counted in blocks.
            return ReadPermalockSingulated(password, secured, 0, 0, 0, null, bank, addr, range);
        }
    }
}
