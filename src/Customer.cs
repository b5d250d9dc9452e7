namespace Wellatia
{
    /// <summary>
    /// Wants one type of food and leaves ToleranceDuration seconds after BirthTime.
    /// </summary>
    public class Customer : GameObject
    {
        public float BirthTime;
        public int CoinType;
        public float ToleranceDuration;
    }
}
