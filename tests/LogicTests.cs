/*
 * Runs logic pieces as bare components on new GameObjects, with no grid, joined by LinkStructure.
 * Each assert comes straight after ChangeValue, ReceiveValue or SetGateType with no frame run, so
 * the new value has already passed along the links. The timer test sets TimeManager's static
 * fields by hand and steps UpdateLogicSimulation itself.
 */
using UnityEngine;
using Xunit;

[Collection("Game")]
public class LogicTests
{
    static T Piece<T>() where T : LogicStructure => new GameObject(typeof(T).Name).AddComponent<T>();

    [Fact]
    public void GateSendsOnWhatItsLinkedInputsCombineTo()
    {
        var a = Piece<LogicFunctionNumber>();
        var b = Piece<LogicFunctionNumber>();
        var gate = Piece<LogicGate>();
        var relay = Piece<LogicFunctionGate>();
        a.LinkStructure(gate);
        b.LinkStructure(gate);
        gate.LinkStructure(relay);

        // With only a at 1 the default gate is false and the relay gives 0. Once b is 3, both
        // inputs count as true and the relay gives 1.
        a.floatValue.ChangeValue(1f);
        Assert.False(gate.currentBoolValue);
        Assert.Equal(0f, relay.OutputValue());

        b.floatValue.ChangeValue(3f);
        Assert.True(gate.currentBoolValue);
        Assert.Equal(1f, relay.OutputValue());

        // Toggle turns the relay off even while the gate still sends true.
        relay.Toggle();
        Assert.Equal(0f, relay.OutputValue());
    }

    [Fact]
    public void EachGateTypeCombinesOneTrueAndOneFalseInput()
    {
        var on = Piece<LogicFunctionNumber>();
        var off = Piece<LogicFunctionNumber>();
        on.floatValue.InitializeValue(1f);
        var gate = Piece<LogicGate>();
        on.LinkStructure(gate);
        off.LinkStructure(gate);
        // Each pair gives the result expected for one true and one false input, and the type's
        // name is the failure message.
        var expected = new (LogicGateType, bool)[] {
            (LogicGateType.And, false), (LogicGateType.Or, true), (LogicGateType.Nand, true),
            (LogicGateType.Nor, false), (LogicGateType.Xor, true), (LogicGateType.Xnor, false),
        };
        foreach (var (type, result) in expected)
        {
            gate.SetGateType(type);
            Assert.True(result == gate.currentBoolValue, type.ToString());
        }
    }

    [Fact]
    public void CounterCountsRisingEdgesAndStartsAgainWhenReached()
    {
        var counter = Piece<LogicFunctionCounter>();
        counter.floatValue.InitializeValue(2f);
        // With a target of 2, two 1s in a row make one rising edge. The 0-then-1 edge is the
        // second and reaches the target, and the next edge starts the count over.
        counter.ReceiveValue(1f);
        counter.ReceiveValue(1f);
        Assert.False(counter.currentBoolValue);
        counter.ReceiveValue(0f);
        counter.ReceiveValue(1f);
        Assert.True(counter.currentBoolValue);
        counter.ReceiveValue(0f);
        counter.ReceiveValue(1f);
        Assert.False(counter.currentBoolValue);
    }

    [Fact]
    public void MathComparesOrComputesAndDividingByZeroGivesZero()
    {
        var math = Piece<LogicFunctionMath>();
        math.comparatorValue.InitializeValue(5f);
        // Input 7 against comparator 5 gives 1 under the default operator. Subtract gives 7 - 5 =
        // 2, and Divide by a comparator of 0 gives 0.
        math.ReceiveValue(7f);
        Assert.Equal(1f, math.OutputValue());
        math.SetOperator(MathOperator.Subtract);
        Assert.Equal(2f, math.OutputValue());
        math.comparatorValue.ChangeValue(0f);
        math.SetOperator(MathOperator.Divide);
        Assert.Equal(0f, math.OutputValue());
    }

    [Fact]
    public void TimerFlipsAfterItsTimeOfUnpausedGameTime()
    {
        var timer = Piece<LogicFunctionTimer>();
        var relay = Piece<LogicFunctionGate>();
        timer.LinkStructure(relay);
        timer.maxTime.InitializeValue(1f);
        TimeManager.isManuallyPaused = false;
        TimeManager.isMenuPaused = false;
        // Each step adds 0.6: after one step 0.6 is under maxTime 1, and after two 1.2 reaches it.
        // The paused steps leave the state as it was, and the static pause flag is cleared again.
        TimeManager.deltaGameTime = 0.6f;
        timer.UpdateLogicSimulation();
        Assert.False(timer.currentBoolValue);
        timer.UpdateLogicSimulation();
        Assert.True(timer.currentBoolValue);
        Assert.Equal(1f, relay.OutputValue());
        TimeManager.isManuallyPaused = true;
        timer.UpdateLogicSimulation();
        timer.UpdateLogicSimulation();
        TimeManager.isManuallyPaused = false;
        Assert.True(timer.currentBoolValue);
    }
}
