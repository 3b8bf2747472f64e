/*
 * Holds constants shared across the program: the default mobile move speed, the world-state file
 * extensions, and the enums for mobile movement and frozen state.
 */
namespace CoreUtil
{
    public static class ShardShared
    {
        public static float c_DefaultMoveSpeedFeetPerSecond = 4.0f;

        public static readonly string c_worldStateFileExt = ".db";
        public static readonly string c_worldStateSaveExt = ".db.save";

        public enum MobileMovementType
        {
            RunToLocationBlockClientInput,
            RunToLocation,
            PushToLocation,
        }

        // Mobiles can be set to multiple MobileFrozenStates simultaneously.
        //  0000 - None
        //  0001 - MoveFrozen
        //  0010 - MoveAndTurnFrozen
        //  0100 - Unused
        public enum MobileFrozenState
        {
            None = 0,
            MoveFrozen = 1 << 0,
            /// <summary>
            /// States combine with bitwise OR, so MoveFrozen | MoveAndTurnFrozen is 3, and a single
            /// state is tested by masking its bit.
            /// </summary>
            MoveAndTurnFrozen = 1 << 1,
        }
    }
}
