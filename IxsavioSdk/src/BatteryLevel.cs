/*
 * Keeps the last reported battery level, which starts at 0, and says whether a new reading differs
 * from it.
 */
namespace Ixsavio.Sdk
{
    internal class BatteryLevel
    {
        private byte _level;

        internal BatteryLevel()
        {
            CurrentLevel = 0;
        }

        internal byte CurrentLevel
        {
            get { return _level; }
            private set { _level = value; }
        }

        internal bool UpdateAndCheck(byte newLevel)
        {
            // Example: with 50 stored, a reading of 40 returns true.
            var isNewLevel = CurrentLevel != newLevel;

            CurrentLevel = newLevel;

            return isNewLevel;
        }
    }
}
