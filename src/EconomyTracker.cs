/*
 * Records coin transactions in batches and, at each advance, turns the current batch into a
 * snapshot holding the player's counts of Gold, RedCoin, BlueCoin and PurpleCoin. Log appends to
 * the current batch, TakeSnapshotAndAdvance moves it into the snapshot queue and starts a new
 * batch, and GetHistory reads counts and matching transactions back out of up to 20 stored
 * snapshots. All static members go through the instance set by the most recent constructor call,
 * so one must exist first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EconomySnapshot {
    /// <summary>
    /// Totals hold only the types loaded through LoadPlayerItem; the transaction list object is
    /// kept as given, not copied.
    /// </summary>
    public ItemList inventoryTotals;
    public List<CoinTransactionLog> coinTransactions;

    public EconomySnapshot (List<CoinTransactionLog> transactions) {
        inventoryTotals = new ItemList();
        coinTransactions = transactions;
    }

    public void LoadPlayerItem(ItemType t) {
        inventoryTotals.AddItem(t, GameManager.Instance._playerInventory.Count(t));
    }

    /// <summary>
    /// Returns 0 when totals are null.
    /// </summary>
    public int CountItem(ItemType t) {
        if (null == inventoryTotals) {
            return 0;
        } else {
            return inventoryTotals.Count(t);
        }
    }

}

public class EconomyTracker {
    private static EconomyTracker _instance;
    public Queue<EconomySnapshot> economySnapshotHistory;

    private List<CoinTransactionLog> currentTransactionList;
    private List<CoinTransactionLog> recentTransactionList;
  
    public EconomyTracker() {
        // 20 is only the starting capacity; the 20-snapshot limit is enforced when snapshots are
        // added.
        economySnapshotHistory = new Queue<EconomySnapshot>(20);
        _instance = this;
    }

    public static EconomyTracker Instance {
        get {
            return _instance;
        }
    }

    /// <summary>
    /// Queue enumeration runs oldest first, so the count list is in time order; transactions of
    /// type t are then gathered from all snapshots in the same order.
    /// </summary>
    public static ItemHistory GetHistory(ItemType t) {
        ItemHistory history = new ItemHistory();
        history.itemType = t;

        foreach (EconomySnapshot snap in _instance.economySnapshotHistory) {
            history.playerInventoryHistory.Add(snap.CountItem(t));
        }

        foreach (EconomySnapshot snap in _instance.economySnapshotHistory) {
            foreach(CoinTransactionLog log in snap.coinTransactions) {
                if (log.coinType == t) {
                    history.AddLog(log);
                }
            }
        }
        return history;
    }

    public static float SnapshotInterval = 4f;

    public static void TakeRateSnapshot() {

    }
    public static List<CoinTransactionLog> RecentTransactions() {
        return _instance.recentTransactionList;
    }
    /// <summary>
    /// A call with no batch yet only starts one. Otherwise the batch becomes both the recent list
    /// and a new snapshot, and a 21st snapshot pushes out the oldest so at most 20 remain.
    /// </summary>
    public static void TakeSnapshotAndAdvance() {
        if (null != _instance.currentTransactionList) {
            _instance.recentTransactionList = _instance.currentTransactionList;

            EconomySnapshot s = new EconomySnapshot(_instance.currentTransactionList);
            s.LoadPlayerItem(ItemType.Gold);
            s.LoadPlayerItem(ItemType.RedCoin);
            s.LoadPlayerItem(ItemType.BlueCoin);
            s.LoadPlayerItem(ItemType.PurpleCoin);

            _instance.economySnapshotHistory.Enqueue(s);

            int totalEarned = 0;

            foreach (CoinTransactionLog log in s.coinTransactions) {
                if (log.coinAmount > 0) {
                    totalEarned += log.coinAmount;
                }
            }

            if (_instance.economySnapshotHistory.Count > 20) {
                _instance.economySnapshotHistory.Dequeue();
            }
        }

        _instance.currentTransactionList = new List<CoinTransactionLog>();
    }

    /// <summary>
    /// Creates the batch lazily, so logging before the first advance still records.
    /// </summary>
    public static void Log(uint target, ItemType coinType, int coinAmount) {
        if (null == _instance.currentTransactionList) {
            _instance.currentTransactionList = new List<CoinTransactionLog>();
        }
        _instance.currentTransactionList.Add(new CoinTransactionLog(target, coinType, coinAmount));
    }

    /// <summary>
    /// The recent list is the same object the newest snapshot holds, so emptying it also empties
    /// that snapshot's transactions.
    /// </summary>
    public void Clear() {
        economySnapshotHistory.Clear();
        if (null != currentTransactionList) {
            currentTransactionList.Clear();
            currentTransactionList = null;
        }
        if (null != recentTransactionList) {
            recentTransactionList.Clear();
            recentTransactionList = null;
        }
 
    }
}
