/*
 * Carries the number of the winning team when a team wins.
 */
using System;

namespace Wellatia
{
    public class TeamWonEventArgs : EventArgs
    {
        public int Team;

        public TeamWonEventArgs(int team)
        {
            Team = team;
        }
    }
}
