namespace ALNOVIO.GH.Core
{
    /// <summary>
    /// Element groups: an element's group is its number divided by the model's group divisor.
    ///
    /// System record KWH 10 / KWL 0 (type 0): the group divisor at word 1.
    /// </summary>
    public static class GroupHelper
    {
        /// <summary>Divisor used when the file has no system record or it holds none.</summary>
        public const int DefaultDivisor = 10000;

        public static int GetDivisor(CdbWrapper cdb)
        {
            int divisor = 0;
            var buf = new byte[1024];
            // The key is drained so that a later read of it starts again at its first record.
            while (cdb.GetRaw(CdbRecords.KwhSystem, CdbRecords.KwlSystemInfo, buf, out int len, 1) == 0)
                if (divisor == 0 && len >= 8 && System.BitConverter.ToInt32(buf, 0) == 0)
                    divisor = System.BitConverter.ToInt32(buf, 4);
            return divisor > 0 ? divisor : DefaultDivisor;
        }

        public static int GetGroup(int nr, int divisor) => nr / divisor;
    }
}
