using System.Collections.Generic;

namespace KeyGuardDrv
{
    /// <summary>
    /// Параметры драйвера
    /// </summary>
    public static class TParameters
    {
        /// <summary>
        /// История версий драйвера, последняя - текущая
        /// </summary>
        public static readonly IEnumerable<string> DriverVersionList = new[] { "1.0.0.0" };
    }
}
