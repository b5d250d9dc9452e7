namespace Wellatia
{
    /// <summary>
    /// A counter that hands out one type of food; CoinType indexes Simulation.Prices.
    /// </summary>
    public class Source : GameObject
    {
        public int CoinType;
    }
}
