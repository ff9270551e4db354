/// <summary>
/// Random sequences that repeat for a seed: the same seed always gives the same numbers.
/// </summary>
public static class RepeatableRandom
{
    public static System.Random SeededInstance(int seed)
    {
        return new System.Random(seed);
    }
}
