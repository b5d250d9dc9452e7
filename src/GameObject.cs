namespace Wellatia
{
    /// <summary>
    /// Anything the simulation places: the dictionaries in Simulation key their state by it.
    /// </summary>
    public class GameObject
    {
    }
}
