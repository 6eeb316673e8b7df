/*
 * Timer intervals in milliseconds and the progress codes that InitForm compares against the
 * numeric field of each progress message.
 */
using System;

namespace KeyGuardVisual
{
    class CONST
    {
        public const Int32 NoAnswerTimerInitInterval = 7000,
                           NoAnswerTimerSyncInterval = 30000;

        public const Int16 ProgressFail_DeviceNoAnswer = -2,
                           ProgressFail_DeviceCommunicationError = -1,
                           ProgressStateSync = -3,
                           ProgressSuccessEnd = 100;
    }
}
