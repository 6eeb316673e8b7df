/*
 * Integer codes for device states and device types, plus one string key, kept as compile-time
 * constants in internal static classes so that driver code can compare raw numbers by name.
 */
namespace BastionCommonConst
{
    /// <summary>
    /// The state codes run without gaps from 0 (pstUnknown) to 49 (pstPreAlarm). These are const
    /// fields, so each value is copied into the code that uses it at compile time, and a renumbered
    /// value takes effect only where that code is rebuilt.
    /// </summary>
    static internal class TBastionDevStates
    {
        public const int pstUnknown = 0;
        public const int pstNormal = 1;
        public const int pstNot = 2;
        public const int pstNotActive = 3;
        public const int pstAlarm = 4;
        public const int pstTrouble = 5;
        public const int pstAlarmIn = 6;
        public const int pstAlarmOut = 7;
        public const int pstAlarmInLimit = 8;
        public const int pstAlarmOutLimit = 9;
        public const int pstCrack = 10;
        public const int pstCrackLimit = 11;
        public const int pstIn = 12;
        public const int pstInLimit = 13;
        public const int pstNormLimit = 14;
        public const int pstNotLimit = 15;
        public const int pstNotLockLimit = 16;
        public const int pstOpen = 17;
        public const int pstOpened = 18;
        public const int pstOpenLimit = 19;
        public const int pstOut = 20;
        public const int pstOutLimit = 21;
        public const int pstTroubleClose = 22;
        public const int pstTroubleCloseLimit = 23;
        public const int pstTroubleOpen = 24;
        public const int pstTroubleOpenLimit = 25;
        public const int pstAlarmOpenHalf = 26;
        public const int pstAlarmOpenHalfLimit = 27;
        public const int pstAlarmNotLock = 28;
        public const int pstOpenHalf = 29;
        public const int pstOpenHalfLimit = 30;
        public const int pstOn = 31;
        public const int pstOff = 32;
        public const int pstNotReady = 33;
        public const int pstActive = 34;
        public const int pstLock = 35;
        public const int pstNotLock = 36;
        public const int pstInForce = 37;
        public const int pstOutForce = 38;
        public const int pstAlarmTrouble = 39;
        public const int pstEntry = 40;
        public const int pstRecord = 41;
        public const int pstLockedNormal = 42;
        public const int pstNormalLocked = 43;
        public const int pstOpenNormal = 44;
        public const int pstNormalOpen = 45;
        public const int pstOpenLocked = 46;
        public const int pstLockedOpen = 47;
        public const int pstHalfArmed = 48;
        public const int pstPreAlarm = 49;
    }

    /// <summary>
    /// Type codes mostly give one number to each type, from 0 to 48, with tpEmpty set apart at
    /// 0xFF. Unlike the state codes, several names here share a value.
    /// </summary>
    static internal class TBastionDevTypes
    {
        /// <summary>
        /// tpSystem, tpUser and tpDriverDevice are all 0. A stored type of 0 cannot tell them
        /// apart, and no two of them can be case labels in one switch, since C# rejects duplicate
        /// constant cases.
        /// </summary>
        public const int tpSystem = 0;
        public const int tpUser = 0;
        public const int tpDriverDevice = 0;
        public const int tpCamera = 1;
        public const int tpMCam = 2;
        public const int tpDoor = 3;
        public const int tpGate = 4;
        public const int tpCU = 5;
        public const int tpAlarmInput = 6;
        public const int tpDetMet = 7;
        public const int tpFlame = 8;
        public const int tpKey = 9;
        public const int tpOut = 10;
        /// <summary>
        /// tpPlan and tpMap share the value 11, with the same consequences as the three zero-valued
        /// names above.
        /// </summary>
        public const int tpPlan = 11;
        public const int tpMap = 11;
        public const int tpZone = 12;
        public const int tpPart = 13;
        public const int tpAdrSmoke = 14;
        public const int tpAdrHeat = 15;
        public const int tpAdrFireKey = 16;
        public const int tpAdrSubZone = 17;
        public const int tpFireGroup = 18;
        public const int tpReader = 19;
        public const int tpKeyboard = 20;
        public const int tpAlarmZone24h = 21;
        public const int tpTurnstation = 22;
        public const int tpMonitorModule = 23;
        public const int tpControlModule = 24;
        public const int tpGateway = 25;
        public const int tpServer = 26;
        public const int tpPartsGroup = 27;
        public const int tpElsysMBNet = 28;
        public const int tpOper = 29;
        public const int tpPanelUser = 30;
        public const int tpLocalPart = 31;
        public const int tpAddressDevice = 32;
        public const int tpRROP = 33;
        public const int tpGlobalPart = 34;
        public const int tpBRoute = 35;
        public const int tpBCheckpoint = 36;
        public const int tpVirtual1 = 37;
        public const int tpVirtual2 = 38;
        public const int tpVirtual3 = 39;
        public const int tpElsysMBESubNet = 40;
        public const int tpElsysMBEDevice = 41;
        public const int tpSerialPort = 42;
        public const int tpGroup = 43;
        public const int tpCUEsa = 44;
        public const int tpCUMesa = 45;
        public const int tpScript = 46;
        public const int tpOPSGroup = 47;
        public const int tpLamp = 48;

        /// <summary>
        /// tpEmpty is 255, well above the highest regular type code of 48, so it never equals any
        /// of them.
        /// </summary>
        public const int tpEmpty = 0xFF; 
    }

    static internal class TDrvCommonConst 
    {
        /// <summary>
        /// The key's text is identical to its name, and code that stores or looks up entries by it
        /// must use this exact spelling and casing.
        /// </summary>
        public const string IndexInGroup = "IndexInGroup";
    }
}
