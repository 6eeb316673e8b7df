using System.Runtime.InteropServices;
namespace Jaldevan.Bastion.Com
{
    // =======================================================
    // Типы источников команд на установку состояния оборудования
    [Guid("24C52F51-DA77-4623-BC9E-A964EE63392E")]
    public enum TControlSource
    {
        /// <summary>
        /// Values are explicit because COM clients see the numbers, so keep them fixed.
        /// </summary>
        cscUser = 0,
        cscReaction = 1,
        cscUserRunningScript = 2
    }
}
