/*
 * Plain holder for a user id, player id and game center id as strings, each null until set.
 */
using System;

namespace TelreVo.Ninja.Game.Shared
{
    public class TransactionData
    {
        public TransactionData()
        { }

        public String UserId
        {
            get;
            set;
        }

        public String PlayerId
        {
            get;
            set;
        }

        public String GameCenterId
        {
            get;
            set;
        }
    }
}
