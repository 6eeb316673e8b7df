using System.Collections.Generic;
using KeyGuardProt;

namespace KeyGuardDrv
{
    /// <summary>
    /// List of the keys of one key cabinet. GetKeyByNumberOfBase returns null when no key has that
    /// place number.
    /// </summary>
    public class TKeyList : List<TKey>
    {
        public void ResetKeyVisibleState() //- Забыть показанные состояния, чтобы следующие ушли в ядро
        {
            foreach (var Item in this)
                Item.ResetVisibleState();
        }

        public TKey GetKeyByNumberOfBase(int ANumberOfBase)
        {
            return Find(Item => Item.NumberOfBase == ANumberOfBase);
        }
    }

    public class TKey
    {
        private readonly TKeyGuardProtDrv FKeyGuardProtDrv;
        public readonly int SDN;
        public readonly int Address;// - Адрес считывателя
        public readonly int NumberOfBase;// - Номер места ключа в базе ключницы
        public readonly string KeyNumber;
        public readonly string RoomName;
        public readonly string Name;
        public bool TheKeyIsKnown;// - Ключница знает этот ключ
        private int FState = -1;// - Последнее отправленное в ядро состояние, -1 - не отправлялось

        public TKey(TKeyGuardProtDrv AKeyGuardProtDrv, int ASDN, int AAddress, int ANumberOfBase, string AKeyNumber, string ARoomName, string AName)
        {
            FKeyGuardProtDrv = AKeyGuardProtDrv;
            SDN = ASDN;
            Address = AAddress;
            NumberOfBase = ANumberOfBase;
            KeyNumber = AKeyNumber;
            RoomName = ARoomName;
            Name = AName;
        }

        /// <summary>
        /// If AState equals the last value sent, nothing is sent. Passing -1 right after a reset is
        /// therefore also swallowed.
        /// </summary>
        public void UpdatingStatus(int AState) //- Отправляет состояние ключа в ядро, если оно изменилось
        {
            if (FState == AState)
                return;
            FState = AState;
            FKeyGuardProtDrv.SetState(SDN, AState);
        }

        /// <summary>
        /// After this, the next UpdatingStatus with any state other than -1 reaches the core, even
        /// if the state is unchanged.
        /// </summary>
        public void ResetVisibleState()
        {
            FState = -1;
        }
    }
}
