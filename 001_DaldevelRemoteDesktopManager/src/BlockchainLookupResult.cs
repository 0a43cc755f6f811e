/*
 * Plain data holder for a cryptocurrency lookup: a balance, the USD price per unit, and
 * transactions with a hash, date, address and amount. Transactions starts null because nothing
 * here initializes it.
 */
using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager
{
    public class BlockchainLookupResult
    {
        public class TransactionResult
        {
            public string Hash { get; set; }
            public DateTime Date { get; set; }
            public string Address { get; set; }
            public double Amount { get; set; }
        }

        // Current balance
        public double Balance { get; set; }
        
        // Current price in USD of 1 unit of this cryptocurrency
        public double USDMultiplier { get; set; }

        public List<TransactionResult> Transactions { get; set; }
    }
}
