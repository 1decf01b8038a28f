using System;
using System.Net.Sockets;
using System.Text;
using NurApiDotNet.Commands;
using NurApiDotNet.Exceptions;

namespace NurApiDotNet
{
    /// <summary>	
    /// NurApi class for communication with reader software library
    /// </summary>
    public partial class NurApi : IDisposable
    {
        #region TAM

        private bool _TAM1(byte keyNum, byte[] key, bool byEpc, byte[] epc,
            byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask)
        {
            // Check the key before any radio traffic so a bad key never starts an exchange with
            // the tag.
            TAM_ParamCheck(key, 0);

            TAM_RESP tamResp = AllocTAMResp();
            // The key number and key are written again just below, and decryption is switched on,
            // so this call does not depend on what the allocator set for those fields.
            TAM_PARAM tamParam = AllocTAMParam(keyNum, key); // Auth runs with default param values
            tamParam.decrypt = true;
            tamParam.keyNum = keyNum;
            Array.Copy(key, tamParam.key, key.Length);

            AuthenticateParam authParam = new AuthenticateParam();
            // The 0x80 and 96 arguments match the 96-bit challenge set just below; change them
            // together if the message length changes.
            authParam = AllocAuthParam(0, 0x80, 96);

            // The 96-bit challenge is 12 bytes: a two-byte header followed by ten random bytes
            // that the tag must echo back inside its encrypted reply.
            byte[] pattern = new byte[12];
            // A fresh random challenge on each call means an old recorded reply will not carry the
            // current bytes and so cannot pass the comparison.
            System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(pattern);
            // The first two challenge bytes are forced to zero after the random fill, so only
            // bytes 2 to 11 stay random; the check below compares against exactly those bytes.
            pattern[0] = 0x00;
            pattern[1] = 0x00;
            authParam.SetMessage(96, pattern);

            AuthenticateResp authResp;
            // When matching by EPC, the EPC is passed as the mask data; otherwise the caller's
            // select mask is used. Both non-EPC branches pass the same arguments, so a zero-length
            // mask is handled the same as a real one.
            if (byEpc)
                authResp = _Authenticate(byEpc, false, 0, sBank, sAddress, sMaskBitLength, epc, authParam);
            else if (sMaskBitLength > 0)
                authResp = _Authenticate(byEpc, true, 1, sBank, sAddress, sMaskBitLength, sMask, authParam);
            else
                authResp = _Authenticate(byEpc, true, 1, sBank, sAddress, sMaskBitLength, sMask, authParam);

            // Any non-zero status from the authenticate exchange is a plain false rather than an
            // exception, so a caller cannot tell a radio failure from a failed verification.
            if (authResp.status == 0)
            {
                if (authResp.bitLength < 128)
                {
                    return false; // Invalid length
                }
                // TAM1 Response Verification
                int i = 0;
                // Decrypt the first 128-bit block of the tag reply with the verifier key; this
                // block carries the confirmation code, the tag random and the echoed challenge
                // bytes. A reply shorter than 128 bits was already rejected above, so 16 bytes are
                // available.
                tamResp.firstBlock = AES_ECB(authResp.reply, key, false);
                // The confirmation code is the first two decrypted bytes read big-endian, so bytes
                // 0x96 then 0xC5 give 0x96C5.
                tamResp.C_TAM = tamResp.firstBlock[i++];
                tamResp.C_TAM <<= 8;
                tamResp.C_TAM |= tamResp.firstBlock[i++];
                if (tamResp.C_TAM != 0x96C5)
                {
                    return false; // Verified failed: Invalid Confirmation Code
                }
                // The tag random is the next four bytes, big-endian, at offsets 2 to 5 of the
                // decrypted block.
                tamResp.TRnd32 = tamResp.firstBlock[i++];
                tamResp.TRnd32 <<= 8;
                tamResp.TRnd32 |= tamResp.firstBlock[i++];
                tamResp.TRnd32 <<= 8;
                tamResp.TRnd32 |= tamResp.firstBlock[i++];
                tamResp.TRnd32 <<= 8;
                tamResp.TRnd32 |= tamResp.firstBlock[i++];
                // The rest of the block, offsets 6 to 15, must equal challenge bytes 2 to 11.
                // Challenge bytes 0 and 1 are fixed and are not echoed, so j starts at 2 while i
                // is already 6.
                int j = 2;
                while (i < 16)
                {
                    if (tamResp.firstBlock[i] != pattern[j])
                        break; // Verified failed
                    i++;
                    j++;
                }
                // The loop only reaches 16 when all ten echoed bytes match; any early break leaves
                // i below 16 and fails verification.
                if (i != 16)
                {
                    return false; // Verified failed: Invalid Random Pattern
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Start TAM1 authentication
        /// </summary>
        /// <param name="keyNum">Verifier Key Identifier</param>
        /// <param name="key">Verifier AES-128 Key</param>
        /// <returns>Returns true if authenticated successfully</returns>
        public bool ISO29167_10_TAM1(byte keyNum, byte[] key)
        {
            return _TAM1(keyNum, key, false, null, 0, 0, 0, null);
        }
        /// <summary>
        /// Start TAM1 authentication
        /// </summary>
        /// <param name="epc">EPC to be matched</param>
        /// <param name="keyNum">Verifier Key Identifier</param>
        /// <param name="key">Verifier AES-128 Key</param>
        /// <returns>Returns true if authenticated successfully</returns>
        public bool ISO29167_10_TAM1ByEPC(byte[] epc, byte keyNum, byte[] key)
        {
            return _TAM1(keyNum, key, true, epc, 0, 0, 0, null);
        }
        /// <summary>
        /// Start TAM1 authentication
        /// </summary>
        /// <param name="keyNum">Verifier Key Identifier</param>
        /// <param name="key">Verifier AES-128 Key</param>
        /// <param name="sBank">Match mask memory bank</param>
        /// <param name="sAddress">Match mask start address</param>
        /// <param name="sMaskBitLength">Match mask length in bits</param>
        /// <param name="sMask">Match mask</param>
        /// <returns>Returns true if authenticated successfully</returns>
        public bool ISO29167_10_TAM1Singulated(byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask,
            byte keyNum, byte[] key)
        {
            return _TAM1(keyNum, key, false, null, sBank, sAddress, sMaskBitLength, sMask);
        }

        /// <summary>
        /// Runs a TAM2 exchange: the same challenge check as TAM1 on the first block, then CBC
        /// decryption of any further memory blocks the tag returns. Failures come back through
        /// tamResp.ok rather than exceptions, except for the unsupported protection modes.
        /// </summary>
        private TAM_RESP _TAM2(bool byEpc, byte[] epc,
            byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask, TAM_PARAM tamParam)
        {
            // The raw first reply block is kept as the CBC IV for the following blocks, so it must
            // be copied before anything decrypts or overwrites the reply.
            byte[] prevBlockTwo = new byte[16];
            TAM_RESP tamResp = AllocTAMResp();
            TAM_PARAM tam2_Param = AllocTAM2Param((byte)tamParam.keyNum, tamParam.key,
                tamParam.blockCount, (byte)tamParam.mpi, (ushort)tamParam.offset, (byte)tamParam.protMode);
            AuthenticateParam authParam = new AuthenticateParam();
            // The expected reply length grows with the requested block count: one fixed part plus
            // one per-block part for each block asked for.
            authParam = AllocAuthParam(0, (ushort)(NUR_DC_RXLF256k + (NUR_DC_RXLF160k * tamParam.blockCount)), TAM2_MSG_BITLEN);

            // The 15-byte TAM2 challenge is a fixed two-byte header, ten random bytes at offsets 2
            // to 11, then three bytes that encode which memory is asked for.
            byte[] pattern = new byte[15];
            System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(pattern);
            pattern[0] = 0x20;
            pattern[1] = 0x01;
            // Byte 12 holds mpi in the high nibble and the high bits of offset in the low nibble;
            // byte 13 holds the low byte of offset. For example, mpi 1 and offset 0x023 give bytes
            // 0x10 and 0x23.
            pattern[12] = (byte)((tamParam.mpi << 4) + (tamParam.offset >> 8));
            pattern[13] = (byte)((byte)tamParam.offset & 0xFF);
            // Byte 14 holds blockCount minus one in the high nibble and protMode in the low
            // nibble, so blockCount 1 with protMode 1 gives 0x01. blockCount must be at least 1 so
            // this value does not go negative.
            pattern[14] = (byte)(((tamParam.blockCount - 1) << 4) + tamParam.protMode);

            authParam.SetMessage(TAM2_MSG_BITLEN, pattern);

            AuthenticateResp authResp = new AuthenticateResp();

            // Both branches pass false as the second flag and 0 as the third, unlike TAM1's masked
            // branch, so the mask path here is handled the same way as the EPC path.
            if (byEpc)
                authResp = _Authenticate(byEpc, false, 0, sBank, sAddress, sMaskBitLength, epc, authParam);
            else
                authResp = _Authenticate(byEpc, false, 0, sBank, sAddress, sMaskBitLength, sMask, authParam);

            if (authResp.status == 0)
            {
                // Protection modes 2 and 3 are rejected only after the tag has already answered,
                // so the radio exchange still takes place before the exception.
                if (tamParam.protMode == 0x2 || tamParam.protMode == 0x3)
                {
                    throw new NotImplementedException("Only Protection Mode 1 supported");
                }

                // At least one full 128-bit block is needed before the confirmation code and the
                // echoed challenge can be checked.
                if (authResp.bitLength < 128)
                {
                    tamResp.ok = false;
                    return tamResp;
                }
                // TAM2 Response
                for (int i = 0; i < 16; i++)
                    prevBlockTwo[i] = authResp.reply[i];
                // With decryption on, the first block is verified exactly as in TAM1: confirmation
                // code 0x96C5, a four-byte tag random, then challenge bytes 2 to 11 at offsets 6
                // to 15.
                if (tam2_Param.decrypt)
                {
                    tamResp.firstBlock = AES_ECB(authResp.reply, tam2_Param.key, false);
                    int i = 0;
                    tamResp.C_TAM = tamResp.firstBlock[i++];
                    tamResp.C_TAM <<= 8;
                    tamResp.C_TAM |= tamResp.firstBlock[i++];
                    if (tamResp.C_TAM != 0x96C5)
                    {
                        tamResp.ok = false;
                        return tamResp; // Verified failed: Invalid Confirmation Code
                    }
                    tamResp.TRnd32 = tamResp.firstBlock[i++];
                    tamResp.TRnd32 <<= 8;
                    tamResp.TRnd32 |= tamResp.firstBlock[i++];
                    tamResp.TRnd32 <<= 8;
                    tamResp.TRnd32 |= tamResp.firstBlock[i++];
                    tamResp.TRnd32 <<= 8;
                    tamResp.TRnd32 |= tamResp.firstBlock[i++];
                    int j = 2;
                    while (i < 16)
                    {
                        if (tamResp.firstBlock[i] != pattern[j])
                            break; // Verified failed
                        i++;
                        j++;
                    }
                    if (i != 16)
                    {
                        tamResp.ok = false;
                        return tamResp; // Verified failed: Invalid Random Pattern
                    }
                    tamResp.response = true;
                    tamResp.ok = true;
                }
                else
                {
                    Array.Copy(authResp.reply, tamResp.firstBlock, tamResp.firstBlock.Length);
                    tamResp.response = true;
                    tamResp.ok = true;
                }
                // The tag reply must be a whole number of 16-byte AES blocks. A length such as 40
                // bytes fails here even though the first block already passed.
                if (authResp.reply.Length % 16 != 0)
                {
                    tamResp.ok = false;
                    return tamResp; // Verified failed, the response is not a multiple of 128-bit blocks
                }
                // Any bytes after the first 16 are memory blocks chained from the first reply
                // block, which is why prevBlockTwo is used as the IV.
                if (tam2_Param.decrypt && authResp.reply.Length - 16 > 0)
                {
                    tamResp.blockData = new byte[32];
                    // The buffer is at least 32 bytes. A shorter tail is zero-padded to 32, so one
                    // 16-byte tail still decrypts as two blocks; the result can therefore hold
                    // more than the tag sent.
                    byte[] respBlock = new byte[Math.Max(32, authResp.reply.Length - 16)];
                    uint j;
                    for (j = 0; j < authResp.reply.Length - 16; j++)
                        respBlock[j] = authResp.reply[16 + j];
                    tamResp.blockData = AES_CBC(respBlock, tam2_Param.key, prevBlockTwo, false);
                    // j ends at the tail length in bytes, so a 32-byte tail gives szBlocks 4; the
                    // count is in 8-byte units, not in 16-byte AES blocks.
                    tamResp.szBlocks = j / 8;
                }
                else
                {
                    // Return the rest of unencrypted response
                    tamResp.blockData = new byte[authResp.reply.Length - 16];
                    for (int j = 0; j < tamResp.blockData.Length; j++)
                        tamResp.blockData[j] = authResp.reply[16 + j];
                }
            }
            return tamResp;
        }
        /// <summary>
        /// Start TAM2 authentication.
        /// </summary>
        /// <remarks>
        /// Tag is untraceable after authentication successfully ends.
        /// </remarks>
        /// <param name="tamParam">TAM2 parameter</param>
        public TAM_RESP ISO29167_10_TAM2(TAM_PARAM tamParam)
        {
            return _TAM2(false, null, 0, 0, 0, null, tamParam);
        }
        /// <summary>
        /// Start TAM2 authentication.
        /// </summary>
        /// <remarks>
        /// Tag is untraceable after authentication successfully ends.
        /// </remarks>
        /// <param name="epc">EPC to set TAM2.</param>
        /// <param name="tamParam">TAM2 parameter</param>
        public TAM_RESP ISO29167_10_TAM2ByEPC(byte[] epc, TAM_PARAM tamParam)
        {
            return _TAM2(true, epc, 0, 0, 0, null, tamParam);
        }
        /// <summary>
        /// Start TAM2 authentication.
        /// </summary>
        /// <remarks>
        /// Tag is untraceable after authentication successfully ends.
        /// </remarks>
        /// <param name="sBank">Match mask memory bank</param>
        /// <param name="sAddress">Match mask start address</param>		
        /// <param name="sMaskBitLength">Match mask length in bits</param>
        /// <param name="sMask">Match mask</param>
        /// <param name="tamParam">TAM2 parameter</param>
        public TAM_RESP ISO29167_10_TAM2Singulated(byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask, TAM_PARAM tamParam)
        {
            return _TAM2(false, null, sBank, sAddress, sMaskBitLength, sMask, tamParam);
        }
        /// <summary>
        /// Single-block AES-128 ECB with no padding: only the first 16 bytes of input are used, and
        /// the key must be 16 bytes. Any provider error is rethrown as a general exception and the
        /// original cause is dropped.
        /// </summary>
        private static byte[] InternalAES128_ECBEncrypt(byte[] input, byte[] key)
        {
            byte[] encryptedBytes = new byte[16];

            try
            {
                var aesObj = System.Security.Cryptography.Aes.Create();

                aesObj.KeySize = 128;
                aesObj.Key = key;
                aesObj.BlockSize = 128;
                aesObj.Mode = System.Security.Cryptography.CipherMode.ECB;
                aesObj.Padding = System.Security.Cryptography.PaddingMode.None;

                var encryptor = aesObj.CreateEncryptor();
                encryptedBytes = encryptor.TransformFinalBlock(input, 0, 16);
            }
            catch
            {
                throw new NurApiGeneralException(
                    "ECBEncrypt error", "InternalAES128_ECBEncrypt", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiUtils_TAM.cs",578);
            }
            return encryptedBytes;
        }
        /// <summary>
        /// Same single-block rules as the encrypt helper: 16 bytes in, 16 bytes out, and only the
        /// first 16 bytes of input are read.
        /// </summary>
        private static byte[] InternalAES128_ECBDecrypt(byte[] input, byte[] key)
        {
            byte[] decryptedBytes = new byte[16];

            try
            {
                var aesObj = System.Security.Cryptography.Aes.Create();

                aesObj.KeySize = 128;
                aesObj.Key = key;
                aesObj.BlockSize = 128;
                aesObj.Mode = System.Security.Cryptography.CipherMode.ECB;
                aesObj.Padding = System.Security.Cryptography.PaddingMode.None;
                
                var decryptor = aesObj.CreateDecryptor();
                decryptedBytes = decryptor.TransformFinalBlock(input, 0, 16);
            }
            catch
            {
                throw new NurApiGeneralException(
                    "ECBDecrypt error", "InternalAES128_ECBDecrypt", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiUtils_TAM.cs",604);
            }
            return decryptedBytes;
        }
        /// <summary>
        /// AES-128 CBC with no padding, so the input must be a non-zero multiple of 16 bytes; that
        /// is checked before any cipher object is made. The output is the same length as the input,
        /// not the 16-byte placeholder.
        /// </summary>
        private static byte[] InternalAES128_CBCEncrypt(byte[] input, byte[] key, byte[] iv)
        {
            if (input == null || key == null || iv == null)
            {
                throw new NurApiInvalidParameterException(
                    "Null buffer", "InternalAES128_CBCEncrypt", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiUtils_TAM.cs",614);
            }
            if ((input.Length < 16) || ((input.Length % 16) != 0))
            {
                throw new NurApiInvalidParameterException(
                    "Invalid input buffer length", "InternalAES128_CBCEncrypt", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiUtils_TAM.cs",616);
            }
            byte[] encryptedBytes = new byte[16];

            try
            {
                var aesObj = System.Security.Cryptography.Aes.Create();

                // The key size is set before the key is assigned, so a key of the wrong length
                // fails at assignment and is reported as a general CBC error.
                aesObj.Mode = System.Security.Cryptography.CipherMode.CBC;
                aesObj.KeySize = 128;
                aesObj.Key = key;
                aesObj.BlockSize = 128;
                aesObj.Padding = System.Security.Cryptography.PaddingMode.None;
                aesObj.IV = iv;

                var encryptor = aesObj.CreateEncryptor(aesObj.Key, aesObj.IV);
                encryptedBytes = encryptor.TransformFinalBlock(input, 0, input.Length);
            }
            catch
            {
                throw new NurApiGeneralException(
                    "CBCEncrypt error", "InternalAES128_CBCEncrypt", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiUtils_TAM.cs",634);
            }
            return encryptedBytes;
        }

        /// <summary>
        /// Mirrors the CBC encrypt helper. The IV must be the ciphertext block that came before the
        /// input; in TAM2 that is the first raw reply block.
        /// </summary>
        private static byte[] InternalAES128_CBCDecrypt(byte[] input, byte[] key, byte[] iv)
        {
            if (input == null || key == null || iv == null)
            {
                throw new NurApiInvalidParameterException(
                    "Null buffer", "InternalAES128_CBCDecrypt", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiUtils_TAM.cs",643);
            }
            if ((input.Length < 16) || ((input.Length % 16) != 0))
            {
                throw new NurApiInvalidParameterException(
                    "Invalid input buffer length", "InternalAES128_CBCDecrypt", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiUtils_TAM.cs",645);
            }
            byte[] decryptedBytes = new byte[16];

            try
            {
                var aesObj = System.Security.Cryptography.Aes.Create();

                aesObj.Mode = System.Security.Cryptography.CipherMode.CBC;
                aesObj.KeySize = 128;
                aesObj.Key = key;
                aesObj.BlockSize = 128;
                aesObj.Padding = System.Security.Cryptography.PaddingMode.None;
                aesObj.IV = iv;

                var decryptor = aesObj.CreateDecryptor(aesObj.Key, aesObj.IV);
                decryptedBytes = decryptor.TransformFinalBlock(input, 0, input.Length);
            }
            catch
            {
                throw new NurApiGeneralException(
                    "CBCDecrypt error", "InternalAES128_CBCDecrypt", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiUtils_TAM.cs",663);
            }
            return decryptedBytes;
        }

        /// <summary>
        /// Picks the ECB direction; the 16-byte initial buffer is always replaced by the helper's
        /// result.
        /// </summary>
        private static byte[] AES_ECB(byte[] input, byte[] key, bool encrypt)
        {
            byte[] outputData = new byte[16];

            if (encrypt)
            {
                outputData = InternalAES128_ECBEncrypt(input, key);
            }
            else
            {
                outputData = InternalAES128_ECBDecrypt(input, key);
            }
            return outputData;
        }

        /// <summary>
        /// Shared CBC entry point. The null check here runs before the helper's own checks so that
        /// the message names the direction; length rules are left to the helper.
        /// </summary>
        private static byte[] AES_CBC(byte[] input, byte[] key, byte[] iv, bool encrypt)
        {
            string logPrefix = "AES128 CBC ";
            byte[] outputData = null;

            if (encrypt)
            {
                logPrefix += "encrypt: ";
            }
            else
            {
                logPrefix += "decrypt: ";
            }

            if (input == null || key == null || iv == null)
            {
                throw new NurApiInvalidParameterException(
                    logPrefix + " invalid parameter(s)", "AES_CBC", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiUtils_TAM.cs",697);
            }
            outputData = new byte[input.Length];

            if (encrypt)
            {
                outputData = InternalAES128_CBCEncrypt(input, key, iv);
            }
            else
            {
                outputData = InternalAES128_CBCDecrypt(input, key, iv);
            }
            return outputData;
        }
        #endregion TAM

    #region WLAN

    /// <summary>
    /// Enable/Disable WLAN radio power.
    /// </summary>
    /// <param name="enable">
    /// True to enable WLAN radio power.
    /// False to disable WLAN radio power (Default).
    /// </param>
    /// <see cref="WLanScanEnable"/>
    public void WLanEnable(bool enable)
        {
            // The buffer is four bytes, but only the command id, subcommand and flag are set; the
            // last byte stays zero.
            byte[] data = new byte[4];
            ThrowIfNotConnected();

            data[0] = (byte)WLanCommands.FCAPP_CUSTOM_WLAN_CID;
            data[1] = (byte)WLanCommands.FCAPP_CUSTOM_WLAN_ENABLE;
            data[2] = enable? (byte)1 : (byte)0;
            
            try
            {
                var cmd = new NurCmdCustom((byte)NUR_CUSTOMCMD_CODES.NUR_CUSTOMCMD_APP1, data);
                cmd.Execute(this);
                cmd.GetResponse();
            }
            catch (Exception e)
            {
                ELog(() => "WLanEnable fail: " + e.Message.ToString());
                throw;
            }
        }

        /// <summary>
        /// Enable/Disable WLAN scan state
        /// </summary>
        /// <param name="enable">
        /// True to enable WLAN scan state.
        /// False to disable WLAN scan state (Default).
        /// </param>
        /// <see cref="WLanEnable"/>
        public void WLanScanEnable(bool enable)
        {
            byte[] data = new byte[4];

            ThrowIfNotConnected();

            // Only enabling is sent to the reader. A disable request throws before any traffic,
            // because scanning cannot be turned off.
            if (enable == false)
            {
                throw new NurApiException("Currently not supported. Scan is always active.","WLanScanEnable", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiWLan.cs",266);
            }

            data[0] = (byte)WLanCommands.FCAPP_CUSTOM_WLAN_CID;
            data[1] = (byte)WLanCommands.FCAPP_CUSTOM_WLAN_SCAN_ENABLE;
            data[2] = (enable == true ? (byte)1 : (byte)0);

            try
            {
                var cmd = new NurCmdCustom((byte)NUR_CUSTOMCMD_CODES.NUR_CUSTOMCMD_APP1, data);
                cmd.Execute(this);
                cmd.GetResponse();
            }

            catch (Exception E)
            {
                throw new NurApiException("WLanScanEnable(): ", E.ToString(), "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiWLan.cs",281);
            }
        }

        /// <summary>
        /// Get WLAN status
        /// </summary>
        /// <returns>
        /// Returns the current status of the WLAN.
        /// </returns>
        public WLanStatus WLanGetStatus()
        {
            byte[] cmdStr = new byte[2];
            int ind = 0;
            byte[] resp = new byte[194];

            ThrowIfNotConnected();
            cmdStr[0] = (byte)WLanCommands.FCAPP_CUSTOM_WLAN_CID;
            cmdStr[1] = (byte)WLanCommands.FCAPP_CUSTOM_WLAN_STATUS;

            WLanStatus wlanStatus = new WLanStatus();

            try
            {
                var cmd = new NurCmdCustom((byte)NUR_CUSTOMCMD_CODES.NUR_CUSTOMCMD_APP1, cmdStr);
                cmd.Execute(this);
                resp = cmd.GetResponse();
            }
            catch (Exception E)
            {
                throw new NurApiException("WLanGetStatus ", E.ToString(), "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiWLan.cs",312);
            }

            // Layout: six 4-byte words, four 16-byte version strings, three words, the MAC (6),
            // SSID (32), connection SSID (32), connection MAC (6), the scan time word, then two
            // 2-byte RSSI fields.
            wlanStatus.wlan_status = resp[ind]; ind += 4;
            wlanStatus.role = resp[ind]; ind += 4;
            wlanStatus.wlan_connection_status = resp[ind]; ind += 4;
            wlanStatus.profile_count = resp[ind]; ind += 4;
            wlanStatus.lasterror = resp[ind]; ind += 4;
            wlanStatus.ChipId = resp[ind]; ind += 4;

            // Version strings are copied byte for byte into chars with no decoding, so trailing
            // zero bytes stay in the arrays.
            wlanStatus.FwVersion = new char[16];
            for (int i = 0; i < 16; i++)
                wlanStatus.FwVersion[i] = (char)resp[ind++];
            wlanStatus.PhyVersion = new char[16];
            for (int i = 0; i < 16; i++)
                wlanStatus.PhyVersion[i] = (char)resp[ind++];
            wlanStatus.NwpVersion = new char[16];
            for (int i = 0; i < 16; i++)
                wlanStatus.NwpVersion[i] = (char)resp[ind++];
            wlanStatus.HostDrvVer = new char[16];
            for (int i = 0; i < 16; i++)
                wlanStatus.HostDrvVer[i] = (char)resp[ind++];
			
            wlanStatus.RomVersion = resp[ind]; ind += 4;
            // Only the first byte of the IP and gateway words is kept, so these fields do not hold
            // full addresses.
            wlanStatus.ip = resp[ind]; ind += 4;
            wlanStatus.gwip = resp[ind]; ind += 4;
            
            wlanStatus.mac = new byte[6];
            for (int i = 0; i < 6; i++)
                wlanStatus.mac[i] = resp[ind++];
            wlanStatus.ssid = new byte[32];
            for (int i = 0; i < 32; i++)
                wlanStatus.ssid[i] = resp[ind++];
            wlanStatus.connection_ssid = new byte[32];
            for (int i = 0; i < 32; i++)
                wlanStatus.connection_ssid[i] = resp[ind++];
            wlanStatus.connection_mac = new byte[6];
            for (int i = 0; i < 6; i++)
                wlanStatus.connection_mac[i] = resp[ind++];

            wlanStatus.scantime = resp[ind]; ind += 4;

            wlanStatus.rssi_mgmnt = resp[ind]; ind += 2;
            wlanStatus.rssi_datactrl = resp[ind]; ind += 2;
            return wlanStatus;
        }

        /// <summary>
        /// Get WLAN profile
        /// </summary>
        /// <param name="profileIndex">Profile index to be returned (Range 1-7)</param>
        /// <returns>
        /// Returns the profile with given profile index.
        /// </returns>
        public WLanProfile WLanGetProfile(byte profileIndex)
        {
            // The expected size is 148 bytes: index word 4, SSID 32, MAC 6, security type 1, key
            // 32, user 32, anonymous user 32, certificate index 1, EAP word 4, priority 4. The
            // buffer is replaced by the response.
            byte[] resp = new byte[(4 + 32 + 6 + 1 + 32 + 32 + 32 + 1 + 4 + 4)];
            byte[] cmdStr = new byte[3];
            int ind = 0;
            
            ThrowIfNotConnected();

            // Only profiles 1 to 7 can be listed; 0 is valid only for deletion, where it means all
            // profiles.
            if (profileIndex < 1 || profileIndex > 7)
            {
                throw new NurApiException("profileIndex out of range. (Use 1-7)", "WLanGetProfile", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiWLan.cs",404);
            }

            cmdStr[0] = (byte)WLanCommands.FCAPP_CUSTOM_WLAN_CID;
            cmdStr[1] = (byte)WLanCommands.FCAPP_CUSTOM_WLAN_LISTPROFILE;
            cmdStr[2] = profileIndex;

            WLanProfile profile;
            profile = new WLanProfile();

            try
            {
                var cmd = new NurCmdCustom((byte)NUR_CUSTOMCMD_CODES.NUR_CUSTOMCMD_APP1, cmdStr);
                cmd.Execute(this);
                resp = cmd.GetResponse();
            }
            catch (Exception E)
            {
                throw new NurApiException("Exception handling WLanGetProfile() " + E.ToString(), "WLanGetProfile", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiWLan.cs",421);
            }

            // The field order must follow the reader's layout exactly; the 4-byte step after index
            // and eapMethod skips the upper bytes of those words.
            profile.index = resp[ind]; ind += 4;
            profile.ssid = new byte[32];
            for (int i = 0; i < 32; i++)
                profile.ssid[i] = resp[ind++];
            profile.mac = new byte[6];
            for (int i = 0; i < 6; i++)
                profile.mac[i] = resp[ind++];
            profile.secType = resp[ind++];
            profile.secKey = new byte[32];
            for (int i = 0; i < 32; i++)
                profile.secKey[i] = resp[ind++];
            profile.extUser = new byte[32];
            for (int i = 0; i < 32; i++)
                profile.extUser[i] = resp[ind++];
            profile.anonUser = new byte[32];
            for (int i = 0; i < 32; i++)
                profile.anonUser[i] = resp[ind++];
            profile.certIndex = resp[ind++];
            profile.eapMethod = resp[ind]; ind += 4;
            profile.priority = resp[ind];

            return profile;
        }

        /// <summary>
        /// Delete WLAN profile
        /// </summary>
        /// <param name="profileIndex">Profile index to be removed (Range 1-7, 0:removes all profiles)</param>
        public void WLanDelProfile(byte profileIndex)
        {
            byte[] cmdStr = new byte[5];

            ThrowIfNotConnected();

            // A byte cannot be negative, so this single upper-bound check covers the whole range 0
            // to 7, and 0 deletes every profile.
            if (profileIndex > 7)
            {
                throw new NurApiException(
                    "profileIndex out of range. (Use 1-7) or 0 (Delete all)", "WLanDelProfile", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiWLan.cs",471);
            }

            cmdStr[0] = (byte)WLanCommands.FCAPP_CUSTOM_WLAN_CID;
            cmdStr[1] = (byte)WLanCommands.FCAPP_CUSTOM_WLAN_REMOVEPROFILE;
            cmdStr[2] = profileIndex;
            // The two trailing bytes are sent as zero padding after the index.
            cmdStr[3] = 0;
            cmdStr[4] = 0;
            
            try
            {
                var cmd = new NurCmdCustom((byte)NUR_CUSTOMCMD_CODES.NUR_CUSTOMCMD_APP1, cmdStr);
                // No response is read here, so only an exception from Execute counts as a failure.
                cmd.Execute(this);
            }
            catch (Exception E)
            {
                throw new NurApiException("Exception handling WLanDelProfile() " + E.ToString(), "WLanDelProfile", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiWLan.cs",488);
            }
        }

        /// <summary>
        /// Add WLAN enterprise profile
        /// </summary>
        /// <param name="ssid">Service set identifer</param>
        /// <param name="secKey">Security key</param>
        /// <param name="user">Username</param>
        /// <param name="anonuser">Anonymous user string</param>
        /// <param name="eapmethod">Protected EAP</param>
        /// <param name="priority">Priority to enable connection in case of several profiles in the list. (0-7)</param>
        public void WLanAddEnterpriseProfile(string ssid, string secKey, string user, string anonuser,
            WLAN_EAP_METHOD eapmethod, byte priority)
        {
            // The 200-byte command is larger than the 132 bytes used; the remainder is sent as
            // zeros.
            byte[] cmdStr = new byte[200];
            int ind = 0;

            ThrowIfNotConnected();

            if (priority > 7)
            {
                throw new NurApiException("priority out of range. (Use 0-7)", "WLanAddEnterpriseProfile", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiWLan.cs",511);
            }

            cmdStr[ind++] = (byte)WLanCommands.FCAPP_CUSTOM_WLAN_CID;
            cmdStr[ind++] = (byte)WLanCommands.FCAPP_CUSTOM_WLAN_ADDENTERPRISEPROFILE;

            // Each string fills a fixed 32-byte slot and stops at the first control character
            // below 32 or at the end of the string. Longer strings are cut at 32, and the rest of
            // the slot stays zero.
            for (int i = 0; i < 32; i++)
            {
                if (i >= ssid.Length || ssid[i] < 32)
                {
                    break; // End marker
                }
                // Chars are narrowed to one byte, so characters above 255 lose their high bits.
                cmdStr[ind + i] = (byte)ssid[i];
            }
            // The write position always moves a full 32 bytes, whatever the string length, so that
            // every field starts at a fixed offset.
            ind += 32;

            for (int i = 0; i < 32; i++)
            {
                if (i >= secKey.Length || secKey[i] < 32)
                {
                    break; // End marker
                }
                cmdStr[ind + i] = (byte)secKey[i];
            }
            ind += 32;

            for (int i = 0; i < 32; i++)
            {
                if (i >= user.Length || user[i] < 32)
                {
                    break; // End marker
                }
                cmdStr[ind + i] = (byte)user[i];
            }
            ind += 32;

            for (int i = 0; i < 32; i++)
            {
                if (i >= anonuser.Length || anonuser[i] < 32)
                {
                    break; // End marker
                }
                cmdStr[ind + i] = (byte)anonuser[i];
            }
            ind += 32;
            cmdStr[ind++] = (byte)eapmethod;
            cmdStr[ind++] = (byte)priority;

            try
            {
                var cmd = new NurCmdCustom((byte)NUR_CUSTOMCMD_CODES.NUR_CUSTOMCMD_APP1, cmdStr);
                cmd.Execute(this);
            }
            catch (Exception E)
            {
                throw new NurApiException("Exception handling WLanAddEnterpriseProfile() " + E.ToString(), "WLanAddEnterpriseProfile", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiWLan.cs",555);
            }
        }

        /// <summary>
        /// Add WLAN profile
        /// </summary>
        /// <param name="ssid">Service set identifer</param>
        /// <param name="secType">Security Type</param>
        /// <param name="secKey">Security key</param>
        /// <param name="priority">Priority to enable connection in case of several profiles in the list. (0-7)</param>
        public void WLanAddProfile(string ssid, byte secType, string secKey, byte priority)
        {
            // Layout: 2 header bytes, a 32-byte SSID, 1 security type, a 32-byte key, 1 priority,
            // 68 bytes in all.
            byte[] cmdStr = new byte[2 + 32 * 2 + 1 + 1];
            int ind = 0;

            ThrowIfNotConnected();

            if (priority > 7)
            {
                throw new NurApiException("Priority out of range. (Use 0-7)", "WLanAddProfile", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiWLan.cs",575);
            }

            // An extra status round trip refuses the add when all seven slots are used, before any
            // profile data is sent.
            if (WLanGetStatus().profile_count == 7)
            {
                throw new NurApiException(
                    "All 7 profiles in use.", "WLanAddProfile", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiWLan.cs",582);
            }

            cmdStr[ind++] = (byte)WLanCommands.FCAPP_CUSTOM_WLAN_CID;
            cmdStr[ind++] = (byte)WLanCommands.FCAPP_CUSTOM_WLAN_ADDPROFILE;

            // A scratch slot is cleared and then filled for each field so that shorter strings are
            // zero-padded to 32 bytes. Strings over 32 chars would overrun this array.
            byte[] zeroedWord = new byte[32];
            for (int i = 0; i < 32; i++)
            {
                zeroedWord[i] = 0;
            }

            for (int i = 0; i < ssid.Length; i++)
            {
                zeroedWord[i] = (byte)ssid[i];
            }

            for (int i = 0; i < 32; i++)
            {
                cmdStr[ind + i] = zeroedWord[i];
            }
            ind += 32;

            cmdStr[ind++] = secType;

            for (int i = 0; i < 32; i++)
            {
                zeroedWord[i] = 0;
            }

            for (int i = 0; i < secKey.Length; i++)
            {
                zeroedWord[i] = (byte)secKey[i];
            }

            for (int i = 0; i < 32; i++)
            {
                cmdStr[ind + i] = zeroedWord[i];
            }
            ind += 32;

            cmdStr[ind++] = priority;

            try
            {
                var cmd = new NurCmdCustom((byte)NUR_CUSTOMCMD_CODES.NUR_CUSTOMCMD_APP1, cmdStr);
                cmd.Execute(this);
                // The reader is given time to store the profile before the next command, using the
                // MAX_CUSTOM_FREQS value as the wait in milliseconds.
                System.Threading.Thread.Sleep(NurApi.MAX_CUSTOM_FREQS);
            }
            catch (Exception E)
            {
                throw new NurApiException("Exception handling WLanAddProfile() " + E.ToString(), "WLanAddProfile", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiWLan.cs",617);
            }
        }

        /// <summary>
        /// Uploads a file in three phases, begin with the name, then 512-byte segments, then an end
        /// frame carrying the CRC. The order must stay as it is because the reader checks the CRC
        /// against what it received.
        /// </summary>
        public void WLanFileWrite(string name, int length, byte[] buf)
        {
            const int MAX_INSTREAM_LENGTH = 1024;
            byte[] cmdStr = new byte[MAX_INSTREAM_LENGTH];
            int ind = 0, n = 0;
            int writeSize = 512; // Length of each segment to be written.
            int size;
            ushort calculatedCrc = (ushort)0;

            ThrowIfNotConnected();

            // The limit is 1,000,000 bytes and applies to length, not to buf.Length; length must
            // not exceed the buffer.
            if (length > 1000000)
            {
                throw new NurApiException(
                    "File size too big. (Max. 1MB)", "WLanFileWrite", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiWLan.cs",641);
            }
            if (name.Length > 64)
            {
                throw new NurApiException(
                    "File name lenght too big. (Max. 64 bytes)", "WLanFileWrite", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiWLan.cs",646);
            }

            for (int i = 0; i < MAX_INSTREAM_LENGTH; i++)
            {
                cmdStr[i] = 0;
            }

            // Open file to write
            cmdStr[ind++] = (byte)WLanCommands.FCAPP_CUSTOM_WLAN_CID;
            cmdStr[ind++] = (byte)WLanCommands.FCAPP_CUSTOM_WLAN_FILEWRITE_BEGIN;

            // ind is advanced before the check, so the name starts at offset 3 and offset 2 is
            // left as zero. A name of exactly 64 chars ends at index 66, well within the 1024-byte
            // frame.
            for (n = 0; n < 64; n++)
            {
                ind++;
                if (n >= name.Length || (byte)name[n] < 32)
                {
                    break;
                }
                cmdStr[ind] = (byte)name[n];
            }

            try
            {
                var cmd = new NurCmdCustom((byte)NUR_CUSTOMCMD_CODES.NUR_CUSTOMCMD_APP1, cmdStr);
                cmd.Execute(this);
            }
            catch (Exception E)
            {
                throw new NurApiException("Exception handling WLAN_FILEWRITE_BEGIN " + E.ToString(), "WLanFileWrite", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiWLan.cs",671);
            }

            // The CRC covers exactly length bytes of buf and is inverted with 0xFFFF before
            // sending; it is computed before the segment loop moves n.
            calculatedCrc = (ushort)(NurApi.CRC16.Calc(buf, 0, length) ^ 0xFFFF);

            for (n = 0; n < length;)
            {
                // Every segment is 512 bytes except the last, which takes what is left. For
                // example, 1300 bytes are sent as 512, 512 and 276.
                if (n + writeSize < length)
                {
                    size = writeSize;
                }
                else
                {
                    size = length - n;
                }

                ind = 0;

                // The whole frame is cleared each time, so bytes after a short final segment are
                // zero and not left over from the previous segment.
                for (int i = 0; i < MAX_INSTREAM_LENGTH; i++)
                {
                    cmdStr[i] = 0;
                }

                // APP Command NUR_CUSTOMCMD_APP1
                cmdStr[ind++] = (byte)WLanCommands.FCAPP_CUSTOM_WLAN_CID;
                cmdStr[ind++] = (byte)WLanCommands.FCAPP_CUSTOM_WLAN_FILEWRITE_SEGMENT;

                // Data starts at offset 2, so the loop copies exactly size bytes and moves n
                // forward; a length of zero sends no segments at all.
                while (ind < size + 2)
                {
                    cmdStr[ind++] = buf[n++];
                }

                try
                {
                    // Each frame is always the full 1024-byte buffer, whatever the segment size.
                    var cmd = new NurCmdCustom((byte)NUR_CUSTOMCMD_CODES.NUR_CUSTOMCMD_APP1, cmdStr);
                    cmd.Execute(this);
                }
                catch (Exception E)
                {
                    throw new NurApiException("Exception handling NUR_ERROR_PROGRAM_FAILED " + E.ToString(), "WLanFileWrite", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiWLan.cs",703);
                }
            }

            ind = 0;
            for (int i = 0; i < MAX_INSTREAM_LENGTH; i++)
            {
                cmdStr[i] = 0;
            }

            // Write file end CRC
            cmdStr[ind++] = (byte)WLanCommands.FCAPP_CUSTOM_WLAN_CID;
            cmdStr[ind++] = (byte)WLanCommands.FCAPP_CUSTOM_WLAN_FILEWRITE_END;
            // The CRC is sent high byte first.
            cmdStr[ind++] = (byte)(calculatedCrc >> 8);
            cmdStr[ind++] = (byte)(calculatedCrc);

            try
            {
                var cmd = new NurCmdCustom((byte)NUR_CUSTOMCMD_CODES.NUR_CUSTOMCMD_APP1, cmdStr);
                cmd.Execute(this);
            }
            catch (Exception E)
            {
                throw new NurApiException("Exception handling WLAN_FILEWRITE_END " + E.ToString(), "WLanFileWrite", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiWLan.cs",722);
            }
        }

        /// <summary>
        /// Delete file on the reader
        /// </summary>
        /// <param name="name">Filename</param>
        public void WLanFileDelete(string name)
        {
            byte[] cmdStr = new byte[100];
            int ind = 0, n = 0;

            ThrowIfNotConnected();

            if (name.Length > 64)
            {
                throw new NurApiException(
                    "File name lenght too big. (Max. 64 bytes)", "WLanFileDelete", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiWLan.cs",742);
            }

            cmdStr[ind++] = (byte)WLanCommands.FCAPP_CUSTOM_WLAN_CID;
            cmdStr[ind++] = (byte)WLanCommands.FCAPP_CUSTOM_WLAN_FILEREMOVE;

            // The name is laid out as in the file write: it starts at offset 3, stops at the first
            // control character, and the rest stays zero.
            for (n = 0; n < 64; n++)
            {
                ind++;
                if (n >= name.Length || (byte)name[n] < 32)
                {
                    break;
                }
                cmdStr[ind] = (byte)name[n];
            }

            try
            {
                var cmd = new NurCmdCustom((byte)NUR_CUSTOMCMD_CODES.NUR_CUSTOMCMD_APP1, cmdStr);
                cmd.Execute(this);
            }
            catch (Exception E)
            {
                throw new NurApiException("Exception handling WLanFileDelete() " + E.ToString(), "WLanFileDelete", "C:\\Users\\builder\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\NurApiWLan.cs",763);
            }
        }
        #endregion WLAN

        #region Tracing

        /// <summary>
        /// Trace data for debugging purposes for a given tag and match filter
        /// Trace data is received with event NurApi.TraceTagEvent
        /// First parameter of the event is the trace event data.
        /// </summary>
        /// <param name="sBank">Match filter bank</param>
        /// <param name="sAddress">Match filter Address</param>
        /// <param name="sMaskBitLength">Length of the filter in bits</param>
        /// <param name="sMask">Filter data</param>
        /// <param name="flags">Flags for trace tag command</param>
        /// <see cref="NUR_TRACE_DATA_TYPE_INVENTORY"/>
        public TraceTagData TraceTag(byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask, int flags)
        {
            var cmd = new NurCmdTraceTag(flags, sBank, sAddress, sMaskBitLength, sMask);
            return cmd.Execute(this);
        }

        /// <summary>
        /// Trace data for debugging purpose which matches the given EPC
        /// </summary>
        /// <remarks>
        /// Trace data is received with event NurApi.TraceTagEvent
        /// First parameter of the event is the trace event data.
        /// </remarks>
        /// <param name="epc">Trace the inventory operations of given tag.</param>
        /// <param name="flags">Flags for trace tag command</param>
        /// <see cref="NUR_TRACE_DATA_TYPE_INVENTORY"/>
        public TraceTagData TraceTagByEPC(byte[] epc, int flags)
        {
            // For the EPC variant, bank 1 is passed, the NUR_DC_RXLF80k constant is passed as the
            // mask address, and the mask length is the EPC length in bits, so a 12-byte EPC gives
            // 96.
            return TraceTag(1, NurApi.NUR_DC_RXLF80k, epc.Length * 8, epc, flags);
        }		

        /// <summary>
        /// Check that Module (NURAPI) is in Trace mode and emits Trace events.
        /// </summary>
        /// <returns>True if Trace mode is running</returns>
        public bool IsTraceRunning()
        {
            // Reflects only the flag kept by this object, with no query to the reader.
            return mTraceStreamRunning;
        }

        #endregion tracing

        /// <summary>
        /// Single scan of a tag.
        /// </summary>
        /// <remarks>
        /// To be used only when the reader is in Programming state.
        /// For auto scan use  C# EventHandlerTag.  
        /// </remarks>
        /// <returns>
        /// Returns the scanned tags.
        /// </returns>
        /// <param name="timeout">Blocking scan for no more than X milliseconds</param>
        /// <exception>NurApiException</exception>
        /// <example>
        /// Usage:
        /// <code>
        /// try
        /// {
        ///    nurapiInstance.InventoryBegin();
        ///    nurapiInstance.InventoryStreamSetFlags(
        ///         NurApi.INVENTORY_FLAG_ADAPTIVE_Q | NurApi.DISABLE_PSEUDO_HW_TAGOP);
        ///    NurApi.TriggerReadData received;
        ///    try
        ///    {
        ///        received = nurapiInstance.ScanSingle(500);
        ///        // NOTE: No new scans while not finished when running ScanSingle.
        ///        //       Blocks for 500ms
        ///        if (received != null)
        ///        {
        ///            Console.WriteLine("\nReceived tag:");
        ///            foreach (byte b in received.EPC)
        ///            {
        ///                Console.WriteLine("{0:X2}", (int)b);
        ///            }
        ///            Console.WriteLine(
        ///                "RSSI:{0} scaled:{1}dBm",
        ///                received.RSSI,
        ///                received.ScaledRSSI);
        ///        }
        ///    }
        ///    catch (NurApiException ex)
        ///    {
        ///        Console.WriteLine("ERROR while scanning tag or in event handler.");
        ///        Console.WriteLine(ex.Message);
        ///    }
        ///    nurapiInstance.InventoryStop();
        /// }
        /// catch (NurApiException ex)
        /// {
        ///     Console.WriteLine("ERROR while starting inventory");
        ///     Console.WriteLine(ex.Message);
        /// }
        /// </code>
        /// </example>
        public TriggerReadData ScanSingle(int timeout)
        {
            var cmd = new NurCmdScanSingle(timeout);
            return cmd.Execute(this);
        }

        /// <summary>
        /// Read tag data and passwords from selected block(s).
        /// </summary>
        /// <remarks>
        /// All reading must be done using valid tag response cached before.
        /// Use Scan (Either Read or SetupSelectedTag) before reading.
        /// EPC and Password must be known previously.
        /// Read/Write - To write, use NurApi.WriteTagXXX
        /// </remarks>
        /// <param name="passwd">Tag password (for Gen2 only)</param>
        /// <param name="secured">Use tag security</param>
        /// <param name="bank">Memory bank (NUR_BANK)</param>
        /// <param name="address">Start block (32-bit)</param>
        /// <param name="byteCount">Amount of bytes to read. Use NUR_READ_ALL to read whole area.</param>
        public byte[] ReadTag(uint passwd, bool secured, byte bank, uint address, int byteCount)
        {
            var cmd = new NurCmdReadTag(
                passwd, secured, 0, 0, 0, null, bank, address, byteCount);
            cmd.Execute(this);
		return cmd.GetResponse();
        }

        /// <summary>
        /// Read tag data and passwords from selected u32 array of block of memory. 
        /// </summary>
        /// <remarks>
        /// All reading must be done using valid tag response cached before.
        /// Use Scan (Either Read or SetupSelectedTag) before reading.
        /// EPC and Password must be known previously.
        /// Read/Write - To write, use NurApi.WriteTagXXX
        /// </remarks>
        /// <param name="passwd">Tag password (for Gen2 only)</param>
        /// <param name="secured">Use tag security</param>
        /// <param name="sBank">Tag mask memory bank</param>
        /// <param name="sAddress">Tag mask memory start address</param>
        /// <param name="sMaskBitLength">Tag mask length in bits</param>
        /// <param name="sMask">Tag mask</param>
        /// <param name="rdBank">Memory bank (NUR_BANK)</param>
        /// <param name="rdAddress">Start block (32-bit)</param>
        /// <param name="rdByteCount">Amount of bytes to read. Use NUR_READ_ALL to read whole area.</param>
        public byte[] ReadSingulatedTag(uint passwd, bool secured, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask,
            byte rdBank, uint rdAddress, int rdByteCount)
        {
            var cmd = new NurCmdReadTag(passwd, secured, sBank, sAddress, sMaskBitLength,
                sMask, rdBank, rdAddress, rdByteCount);
            cmd.Execute(this);
		return cmd.GetResponse();
        }

        /// <summary>
        /// Read tag data and passwords from given tag block(s).
        /// </summary>
        /// <remarks>
        /// All reading must be done using valid tag response cached before.
        /// Use Scan (Either Read or SetupSelectedTag) before reading.
        /// EPC and Password must be known previously.
        /// Read/Write - To write, use NurApi.WriteTagXXX
        /// </remarks>
        /// <param name="passwd">Tag password (for Gen2 only)</param>
        /// <param name="secured">Use tag security</param>
        /// <param name="sBank">Tag mask memory bank</param>
        /// <param name="sAddress">Tag mask memory start address</param>
        /// <param name="sMask">Tag mask</param>
        /// <param name="rdBank">Memory bank (NUR_BANK)</param>
        /// <param name="rdAddress">Start block (32-bit)</param>
        /// <param name="rdByteCount">Amount of bytes to read. Use NUR_READ_ALL to read whole area.</param>
        public byte[] ReadSingulatedTag(uint passwd, bool secured, byte sBank, uint sAddress, byte[] sMask,
            byte rdBank, uint rdAddress, byte rdByteCount)
        {
            // The mask length is taken from the whole array, so every byte of sMask counts as
            // filter bits.
            return ReadSingulatedTag(passwd, secured, sBank, sAddress, sMask.Length * 8, sMask,
                rdBank, rdAddress, rdByteCount);
        }

        /// <summary>
        /// Read tag data and passwords from given EPC tag.
        /// </summary>
        /// <remarks>
        /// All reading must be done using valid tag response cached before.
        /// Use Scan (Either Read or SetupSelectedTag) before reading.
        /// EPC and Password must be known previously.
        /// Read/Write - To write, use NurApi.WriteTagXXX
        /// </remarks>
        /// <param name="passwd">Tag password (for Gen2 only)</param>
        /// <param name="secured">Use tag security</param>
        /// <param name="epc">EPC value as byte array</param>
        /// <param name="rdBank">Memory bank (NUR_BANK)</param>
        /// <param name="rdAddress">Start block (32-bit)</param>
        /// <param name="rdByteCount">Amount of bytes to read. Use NUR_READ_ALL to read whole area.</param>
        public byte[] ReadTagByEPC(uint passwd, bool secured, byte[] epc, byte rdBank, uint rdAddress, int rdByteCount)
        {
            return ReadSingulatedTag(passwd, secured, 1, NurApi.NUR_DC_RXLF80k, epc.Length * 8, epc, rdBank, rdAddress,
                rdByteCount);
        }

        /// <summary>
        /// Read tag specific data with a custom read command given in parameters.
        /// </summary>
        public byte[] CustomReadTag(uint rdCmd, byte cmdBits, uint rdBank, byte bankBits, uint passwd, bool secured, uint address, int byteCount)
        {
            // No mask is passed, so no singulation takes place.
            return CustomReadSingulatedTag(rdCmd, cmdBits, rdBank, bankBits, passwd, secured, 0, 0, 0, null, address, byteCount);
        }
    }
}
