/*
 * Diagnostics subcommands start at 1; NUR_CMD_DIAG_LAST implicitly becomes 3.
 */
namespace NurApiDotNet.Commands
{
    public enum CMD_DIAG
    {
        NUR_CMD_DIAG_GETREPORT = 1,
        NUR_CMD_DIAG_CFG = 2,

        NUR_CMD_DIAG_LAST,
    }
}
