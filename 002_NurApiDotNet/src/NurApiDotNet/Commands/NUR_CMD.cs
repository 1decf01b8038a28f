/*
 * Reader command codes fall into groups, and each group restarts at an explicit base: basic
 * commands at 0x01, setup at 0x20, tag operations at 0x30, NXP at 0x50, RF at 0x60 and firmware at
 * 0x70. Members between bases count up implicitly, and the highest, SCRATCHDATA, is 0x79, below
 * the 0x80 where notification codes begin.
 */
namespace NurApiDotNet.Commands
{
    public enum NUR_CMD
    {
        /// <summary>
        /// NUR_BASIC_BASE and NUR_CMD_PING share 0x01, so converting 0x01 back to a name may return
        /// either one.
        /// </summary>
        NUR_BASIC_BASE = 0x01,
        NUR_CMD_PING = 0x01,
        NUR_CMD_ACK,
	    NUR_CMD_RESET,              
	    NUR_CMD_GETMODE,     	
	    NUR_CMD_CLEARIDBUF, 	
	    NUR_CMD_GETIDBUF,	
        NUR_CMD_GETMETABUF,	
        NUR_CMD_GETSYSTEM,        
        NUR_CMD_GETREADERINFO,    
        NUR_CMD_MCUARCH,            
        NUR_CMD_DEVCAPS,            
        NUR_CMD_VERSIONEX,		    
        NUR_CMD_BEEP,               
        NUR_CMD_STOPALLCONT,        
        NUR_CMD_CONFIGGPIO,         
        NUR_CMD_GETGPIO,            
        NUR_CMD_SETGPIO,            
        NUR_CMD_SENSORS,            
        NUR_CMD_FACTORYRESET,       
        NUR_CMD_RESTART,            
        NUR_CMD_GETETHCONFIG,       
        NUR_CMD_SETETHCONFIG,       
        NUR_CMD_TITLE_SET,          
        NUR_CMD_TITLE_GET,          

        /// <summary>
        /// TITLE_GET implicitly ends the basic block at 0x18, leaving 0x19 to 0x1D unassigned.
        /// </summary>
        NUR_CMD_GETFWINFO = 0x1E,       
        /// <summary>
        /// Counting from 0x20 puts DIAG at 0x2B; inserting a member here renumbers every later one
        /// in the block.
        /// </summary>
        NUR_CMD_SETBDR = 0x20,         
        NUR_CMD_ANTIDTRANSLATION,      
        NUR_CMD_LOADSETUP2,
        NUR_CMD_INVREADCONFIG,
        NUR_CMD_GETREGIONINFO,
        NUR_CMD_ANTENNAMAP,
        NUR_CMD_ANTPOWER,
        NUR_CMD_ANTENNA,
        NUR_CMD_STORESETUP,
        NUR_CMD_CUSTOMHOP,
        NUR_CMD_CUSTOMHOP_EX,
        NUR_CMD_DIAG,

        /// <summary>
        /// Tag operations count from 0x30: READ is 0x33, WRITE 0x34, and GEN2V2 ends at 0x46.
        /// </summary>
        NUR_CMD_SCANSINGLE = 0x30,
        NUR_CMD_INVENTORY,
	    NUR_CMD_INVENTORYSEL,
	    NUR_CMD_READ,
	    NUR_CMD_WRITE,
	    NUR_CMD_BLWRITE,
	    NUR_CMD_LOCK,
        NUR_CMD_KILL,
	    NUR_CMD_TRACETAG,
	    NUR_CMD_INVENTORYSTREAM,	
        NUR_CMD_RESETTARGET,		
        NUR_CMD_INVENTORYEX,
        NUR_CMD_CUSTREAD,
        NUR_CMD_CUSTWRITE,
        NUR_CMD_CUSTBLWRITE,
        NUR_CMD_CUSTOMEXCHANGE,
        NUR_CMD_BLKERASE,
        NUR_CMD_INVENTORYREAD,
        NUR_CMD_BLWRITE_EX,
        NUR_CMD_EPCENUM,
        NUR_CMD_PERMALOCK,
        NUR_CMD_TAGTRACKING_STREAM,
        NUR_CMD_GEN2V2,

        NUR_NXPCMD_RDPROTECT = 0x50,	
        NUR_NXPCMD_EAS,			    
        NUR_NXPCMD_EASALARM,		
        NUR_MZ4CMD_QT,			    
        NUR_NXPCMD_EASALARMSTREAM,	

        /// <summary>
        /// The explicit 0x55 equals the implicit count after EASALARMSTREAM (0x54), so it holds
        /// this value fixed if members are added above.
        /// </summary>
        NUR_CMD_ACC_EXT = 0x55,			
        NUR_EXT = 0x56,			

        // non essential commands
        NUR_CMD_GETREFPOWER = 0x60,
        /// <summary>
        /// Counts on from GETREFPOWER at 0x60, ending at MEASURE_RAW_BLF, which is 0x6D.
        /// </summary>
        NUR_CMD_CONTCARR,			
        NUR_CMD_CARRIER,
        NUR_CMD_SCANCHANNELS,
        NUR_CMD_RFSETTINGS,
        NUR_CMD_RFRESERVED1,
        NUR_CMD_TUNEANTENNA,		
        NUR_CMD_GETREFPOWEREX,
        NUR_CMD_GRIDANTENNA_DEPRECATED,
        NUR_CMD_NOTCHFILTER,
        NUR_CMD_SETCHANNEL,
        NUR_CMD_AUTOTUNE_TESTING_NOTINUSE,
        NUR_CMD_ANTPOWEREX_TESTING_NOTINUSE,
	    NUR_CMD_MEASURE_RAW_BLF,

        // firmware maintanance/bootloader commands
        NUR_CMD_UNLOCKALL = 0x70,
        NUR_CMD_PAGEWRITE,
        NUR_CMD_PAGEREAD,
        NUR_CMD_ENTERBOOT,
        NUR_CMD_APPVALIDATE,
        NUR_CMD_QUERYCRC,
        NUR_CMD_PRODUCTION_CFG,
        NUR_CMD_BLVALIDATE,
        /// <summary>
        /// BLVALIDATE implicitly reaches 0x77, so the explicit 0x78 matches the running count;
        /// SCRATCHDATA is 0x79.
        /// </summary>
        NUR_CMD_CRYPTOBYPASS = 0x78,
        NUR_CMD_SCRATCHDATA
    }
}
