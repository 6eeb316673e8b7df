/*
 * Holds one user's name, password, card number bytes and integer key list, all set once by the
 * constructor; FullInit takes a list of these.
 */
using System.Collections.Generic;

namespace KeyGuardCommon
{
    public class TUser
    {
        public readonly string Name;
        public readonly string Pass;
        public readonly byte[] CardNo;
        public readonly List<int> Keys;

        public TUser(string AName, string APass, byte[] ACardNo, List<int> AKeys)
        {
            this.Name = AName;
            this.Pass = APass;
            this.CardNo = ACardNo;
            this.Keys = AKeys;
        }
    }
}
