/*
 * Keeps economy history for one item: a series of inventory snapshots used to estimate a
 * per-minute rate, and coin totals summed per target ID from transaction logs.
 */
using System.Collections.Generic;
using System.Linq;
using CityBoard.Serialization;
using UnityEngine;

public class ItemHistory {
    public ItemType itemType;
    float duration;
    
    public List<int> playerInventoryHistory;

    public Dictionary<uint, int> targetConsumptionOverPeriod;

    public ItemHistory() {
        playerInventoryHistory = new List<int>();
        targetConsumptionOverPeriod = new Dictionary<uint, int>();
    }

    /// <summary>
    /// Adds the log's coin amount to that target's running total, starting the total at that amount
    /// the first time the target appears: logs of 5 then 3 for one target leave 8.
    /// </summary>
    public void AddLog(CoinTransactionLog log) {
        int existing;
        if (targetConsumptionOverPeriod.TryGetValue(log.targetID, out existing)) {
            targetConsumptionOverPeriod[log.targetID] = existing + log.coinAmount;
        }
        else {
            targetConsumptionOverPeriod[log.targetID] = log.coinAmount;
        }
    }

    /// <summary>
    /// Uses the last 10 snapshots at most, and returns 0 with fewer than 2. With 10 snapshots
    /// rising 20 each and SnapshotInterval 6, the average step is 20 and the result is 60/6*20
    /// = 200.
    /// </summary>
    public int AveragePerMinute() {
        var totalPoints = playerInventoryHistory.Count;
        if (totalPoints < 2) {
            return 0;
        }

        var countedPoints = Mathf.Min(totalPoints, 10);
        var count = 0;
        for (int i = 1; i < countedPoints; i++) {
            // Steps are taken from the newest snapshot backwards, so their sum equals the newest
            // value minus the oldest counted one.
            var thisStep = playerInventoryHistory[totalPoints - i] - playerInventoryHistory[totalPoints - (i + 1)];
            count += thisStep;
        }

        // Dividing by a float keeps a fractional average until the final rounding.
        var averagePerStep = count / (countedPoints - 1f);
        
        var scaledToMinute = 60f / EconomyTracker.SnapshotInterval * averagePerStep;
        return Mathf.RoundToInt(scaledToMinute);
    }
}
