/*
 * Register commands count up from READREG at 0x90 through READALL at 0x97, so NUR_REG_LAST is
 * 0x98.
 */
namespace NurApiDotNet.Commands
{
    public enum CMD_REG
    {
        NUR_CMD_READREG = 0x90,
        NUR_CMD_WRITEREG,            

        NUR_CMD_MAKEPERMANENT,       
        NUR_CMD_WRITELONG,           
        NUR_CMD_REGDUMP,             
        NUR_CMD_GENSETUP,            

        NUR_CMD_READCONT,            
        NUR_CMD_READALL,
        NUR_REG_LAST,
    }
}
