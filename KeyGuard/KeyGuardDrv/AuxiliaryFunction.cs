namespace KeyGuardDrv
{
    public static class AuxiliaryFunction
    {
        /// <summary>
        /// 0x01020304 becomes {04, 03, 02, 01}. Negative values keep their two's-complement bytes.
        /// </summary>
        public static byte[] INT2LE(int AValue) //- Число в 4 байта, младший первый
        {
            return new[] { (byte)AValue, (byte)(AValue >> 8), (byte)(AValue >> 16), (byte)(AValue >> 24) };
        }
    }

    public static class RefMessageNumber
    {
        /// <summary>
        /// Static, so all clients share one counter. A ushort wraps from 65535 to 0.
        /// </summary>
        public static ushort RefNumber;// - Номер последней передачи (REF), общий для всех телеграмм
    }
}
