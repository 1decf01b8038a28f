/*
 * Nested in NurApi, these field-only classes hold GPIO pin configuration entries and per-pin
 * status values, with no behavior of their own.
 */
namespace NurApiDotNet
{
    public partial class NurApi
    {
    #region GPIO data structures

    public class GpioEntry {
        public bool available;
        public bool enabled;
        public int type;
        public int edge;
        public int action;
    }

    public class GpioConfig {
        /// <summary>
        /// Nothing here keeps count equal to the entries array length.
        /// </summary>
        public int count;
        public GpioEntry[] entries;
    }

    public class GpioStatus
    {
        public bool enabled;
        public int type;
        public bool state;
    }

    #endregion
    }
}
