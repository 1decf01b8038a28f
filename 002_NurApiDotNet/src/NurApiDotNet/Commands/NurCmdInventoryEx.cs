/*
 * Starts, restarts or stops an extended inventory and parses its summary reply. The four
 * constructors pick the request: parameters with one filter, parameters with up to eight filters,
 * a stream restart, or a stop. SerializePayload writes the header and filters only when parameters
 * were given. SetStatus keeps the owner's mInventoryStreamRunning flag in step with each reply.
 * The reply has the same layout as the plain inventory command: found count, count in memory,
 * rounds, collisions and Q.
 */
using System;
using System.Collections.Generic;
using NurApiDotNet.Exceptions;

namespace NurApiDotNet.Commands
{
    public class NurCmdInventoryEx : NurCmdWithResp<NurApi.InventoryResponse>
    {
        public const int CMD = 0x3B;
		/// <summary>
		/// Uses the per-command timeout when one is set, else the owner's long communication
		/// timeout.
		/// </summary>
		public override int GetTimeout()
		{
			if (timeout.HasValue == false)
			{
				return mOwner.CommLongTimeoutMilliSec;
			}
			return timeout.Value;
		}

		public override NurApi.InventoryResponse GetResponse()
        {
            return mResp;
        }

        NurApi.InventoryExParams mInvEx = null;
        NurApi.InventoryExFilter[] mFilters = null;
        NurApi.InventoryResponse mResp = new NurApi.InventoryResponse();
        /// <summary>
        /// Becomes bit 0 of the header flag byte.
        /// </summary>
        bool mStream;
        /// <summary>
        /// Restart form: SerializePayload sends only the byte 3.
        /// </summary>
        bool mRerun;
        /// <summary>
        /// Stop form; it also makes SetStatus clear the stream-running flag.
        /// </summary>
        bool mStop;
        
        /// <summary>
        /// Payload size is 9 (8 header bytes and the filter count) plus the single filter's size,
        /// or 0 when invEx is null. With a null invEx nothing else is stored.
        /// </summary>
        public NurCmdInventoryEx(NurApi.InventoryExParams invEx, NurApi.InventoryExFilter filter, bool stream) :
            base(CMD, 0,
                (invEx == null) ? 0 :
                (byte)9 + filter.GetFilterByteSize())
        {
            if (invEx != null)
            {
                // The mask bit length is written as one byte, so more than 255 bits cannot be
                // encoded.
                if (filter.maskBitLength > 255)
                {
                    throw new NurApiInvalidParameterException("Mask bit length too big");
                }

                mInvEx = invEx;
                var flt = new NurApi.InventoryExFilter[] {
                    new NurApi.InventoryExFilter() {
                        truncate = filter.truncate,
                        target = filter.target,
                        action = filter.action,
                        bank = filter.bank,
                        address = filter.address,
                        maskBitLength = filter.maskBitLength,
                        maskData = new byte[filter.maskData.Length]
                    }
                };

                // The mask is copied into the new filter's own array, so a later change to the
                // caller's mask does not affect what is sent.
                filter.maskData.CopyTo(flt[0].maskData, 0);
                mFilters = flt;
                mStream = stream;
            }
        }

        /// <summary>
        /// Rejects more than eight filters; a null array counts as none and gives 9 bytes.
        /// </summary>
        private static int CalculatePayloadSize(NurApi.InventoryExFilter[] filters)
        {
            int filtersSize = 9; // 8 header bytes, 1 filter count

            if (filters != null)
            {
                if (filters.Length > 8)
                {
                    throw new NurApiInvalidParameterException("Too many filters");
                }

                foreach (var f in filters)
                {
                    filtersSize += f.GetFilterByteSize();
                }
            }

            return filtersSize;
        }

        /// <summary>
        /// Keeps a reference to the caller's array, so the filters are written as they stand when
        /// the command is serialized.
        /// </summary>
        public NurCmdInventoryEx(NurApi.InventoryExParams invEx, NurApi.InventoryExFilter[] filters, bool stream) :
            base(CMD, 0,
                (invEx == null) ? 0 : CalculatePayloadSize(filters))
        {
            if (invEx != null)
            {
                mInvEx = invEx;
                mFilters = filters;
                mStream = stream;
            }

        }

        /// <summary>
        /// Restart form with a one-byte payload; the stream flag is stored but not written.
        /// </summary>
        public NurCmdInventoryEx(bool stream) :
            base(CMD, 0, 1)
        {
            mStream = stream;
            mRerun = true;
        }

        public NurCmdInventoryEx() :
            base(CMD, 0, 1)
        {
            mStop = true;
        }

        /// <summary>
        /// Filter layout: truncate, target, action and bank bytes, the address dword, the
        /// bit-length byte, then only as many mask bytes as maskBitLength needs. Example: a 16-bit
        /// mask gives 9 + 2 = 11 bytes.
        /// </summary>
        int SerializeFilter(NurApi.InventoryExFilter filter, byte[] data, int offset)
        {
            int startOffset = offset;
            offset += PacketByte(data, offset, filter.truncate ? 1 : 0);
            offset += PacketByte(data, offset, filter.target);
            offset += PacketByte(data, offset, filter.action);
            offset += PacketByte(data, offset, filter.bank);
            offset += PacketDword(data, offset, (int)filter.address);
            offset += PacketByte(data, offset, filter.maskBitLength);

            // Calculate mask size in bytes
            int maskByteLen = NurApi.BitLenToByteLen(filter.maskBitLength);

            // Insert mask
            if (maskByteLen > 0)
            {
                offset += PacketBytes(data, offset, filter.maskData, maskByteLen);
            }

            return offset - startOffset;
        }

        /// <summary>
        /// Cases are checked in order: stop, restart, no parameters, then the full request.
        /// </summary>
        public override int SerializePayload(byte[] data, int offset)
        {
            int startOffset = offset;
            int flags = 0;

            if (mStop)
            {
                // Stop only, stream is closing
                PacketByte(data, offset, 1);
                return 0;
            }
            else if (mRerun)
            {
                // Restart the stream
                PacketByte(data, offset, 3);
                // Returns 1 because the byte was written at offset without advancing it.
                return 1;
            }
            
            if (mInvEx == null)
            {
                // Run till stop
                return 0;
            }

            // Compile flags
            if (mStream)
            {
                flags |= 0x01;
            }
            
            // Insert header
            offset += PacketByte(data, offset, flags);
            offset += PacketByte(data, offset, mInvEx.Q);
            offset += PacketByte(data, offset, (byte)mInvEx.session);
            offset += PacketByte(data, offset, mInvEx.rounds);
            offset += PacketWord(data, offset, mInvEx.transitTime);
            offset += PacketByte(data, offset, mInvEx.inventoryTarget);
            offset += PacketByte(data, offset, mInvEx.inventorySelState);

            // Insert filters
            if (mFilters != null)
            {
                offset += PacketByte(data, offset, mFilters.Length);

                foreach (var f in mFilters)
                {
                    offset += SerializeFilter(f, data, offset);
                }
            }
            else
            {
                offset += PacketByte(data, offset, 0);
            }

            return offset - startOffset;
        }

        /// <summary>
        /// Status 32 is turned into success. Other failures leave mResp unchanged, and success
        /// reads the same 8-byte summary as NurCmdInventory.
        /// </summary>
        public override void DeserializePayload(byte[] data, int offset, int dataLen)
        {
            if (status == 32)
            {
                // Possibly responded too fast, early response
                status = 0;
            }

            if (status != 0)
            {
                return;
            }

            mResp.numTagsFound = NurPacket.BytesToWord(data, offset);
            offset += 2;
            mResp.numTagsMem = NurPacket.BytesToWord(data, offset);
            offset += 2;
            mResp.roundsDone = NurPacket.BytesToByte(data, offset++);
            mResp.collisions = NurPacket.BytesToWord(data, offset);
            offset += 2;

            mResp.Q = NurPacket.BytesToByte(data, offset);
        }

		/// <summary>
		/// After the base records the status, any successful command other than the stop form marks
		/// the owner's inventory stream as running. A stop, or any failed status, marks it stopped.
		/// </summary>
		public override void SetStatus(int flags, int status)
		{
			base.SetStatus(flags, status);

			if (!mStop && (status == NurApi.SUCCESS))
			{
				mOwner.mInventoryStreamRunning = true; // Inventory stream is running
			}
			else
			{
				mOwner.mInventoryStreamRunning = false; // Inventory stream is not running
			}
		}
    }
}
