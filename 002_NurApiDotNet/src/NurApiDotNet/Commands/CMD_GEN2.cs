/*
 * Gen2 version 2 codes; UNTRACE's 0xE200 needs two bytes, unlike the others.
 */
namespace NurApiDotNet.Commands
{
    public enum CMD_GEN2
    {
        GEN2_V2CMD_AUTH = 0xD5,
        GEN2_V2CMD_UNTRACE = 0xE200,
        GEN2_V2CMD_RDBUF = 0xD2,
    }
}
