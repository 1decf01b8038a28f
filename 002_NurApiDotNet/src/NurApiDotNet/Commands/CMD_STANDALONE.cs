/*
 * Every standalone code from 0xA0 to 0xA9 is explicit, with each GET_n/SET_n pair on adjacent even
 * and odd codes; NUR_ETH_LAST implicitly takes 0xAA.
 */
namespace NurApiDotNet.Commands
{
    public enum CMD_STANDALONE
    {
        NUR_CMD_STANDALONE_GET_1 = 0xA0,
        NUR_CMD_STANDALONE_SET_1 = 0xA1,
        NUR_CMD_STANDALONE_GET_2 = 0xA2,
        NUR_CMD_STANDALONE_SET_2 = 0xA3,
        NUR_CMD_EXTIO = 0xA4,
        NUR_CMD_ETHCLOCK = 0xA5,
        NUR_CMD_ALLOW_NOTIFY = 0xA6,
        NUR_CMD_GET_HCR = 0xA7,
        NUR_CMD_GET_BUFFEREDDATA = 0xA8,
        NUR_CMD_ACK_BUFFEREDDATA = 0xA9,
        NUR_ETH_LAST,
    }
}
