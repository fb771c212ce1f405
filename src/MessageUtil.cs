namespace JSFFileViewer
{
    /// <summary>
    /// Values derived from the fields of the sonar data messages, for charting
    /// </summary>
    public static class MessageUtil
    {
        /// <summary>
        /// Time stamp of a sonar data message: seconds since 1970 and the milliseconds of that second
        /// </summary>
        public static Timestamp GetTimeStamp(JSFData aData)
        {
            // Milliseconds within the second, e.g. 45296789 ms into the day gives 789.
            return new Timestamp { Time = (uint)aData.TimeSince1970, Milliseconds = aData.MillisecondsToday % 1000 };
        }

        /// <summary>
        /// Time stamp of a SAS data message: seconds since 1970 and the milliseconds of that second
        /// </summary>
        public static Timestamp GetTimeStamp(SASData aData)
        {
            return new Timestamp { Time = aData.TimeSince1970, Milliseconds = aData.MillisecondsToday % 1000 };
        }

        /// <summary>
        /// Group coordinate X in the units that CoordUnits gives: m, degrees or, when unknown, as recorded
        /// </summary>
        public static double GetGroupCoordX(JSFData aData)
        {
            return ToCoordUnits(aData.GroupCoordX, aData.CoordUnits);
        }

        /// <summary>
        /// Group coordinate Y in the units that CoordUnits gives: m, degrees or, when unknown, as recorded
        /// </summary>
        public static double GetGroupCoordY(JSFData aData)
        {
            return ToCoordUnits(aData.GroupCoordY, aData.CoordUnits);
        }

        private static double ToCoordUnits(int aCoord, short aCoordUnits)
        {
            switch (aCoordUnits)
            {
                // E.g. 12345 gives 12.345 m.
                case 1:
                    // millimeters
                    return aCoord / 1000.0;
                // Minutes times 10000 become degrees by dividing by 10000 and then by 60; e.g.
                // 18000000 gives 30 degrees.
                case 2:
                    // minutes of arc times 10000
                    return aCoord / 600000.0;
                // E.g. 125 gives 12.5 m.
                case 3:
                    // decimeters
                    return aCoord / 10.0;
                default:
                    return aCoord;
            }
        }
    }
}
