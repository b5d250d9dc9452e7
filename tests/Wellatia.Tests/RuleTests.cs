/*
 * Checks single rules. Name entry goes through the window's key and text events. The match is
 * driven by calling Simulation.Update directly with frames from the game's clock, so no screen
 * switch interferes. xUnit builds a new instance, and so a new TestGame, for each test and
 * disposes it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Wellatia.Effects;
using Xunit;

namespace Wellatia.Tests
{
    public class RuleTests : IDisposable
    {
        private readonly TestGame game = new TestGame();

        public void Dispose()
        {
            game.Dispose();
        }

        [Fact]
        public void NameTakesOnlyCharactersBetweenBangAndTildeLosesOneToBackspaceAndStopsAtTen()
        {
            game.Run(4.5);
            // Of these seven characters only 'a', '#' and 'b' stay: the space, the bounds '!' and
            // '~' themselves, and 'ä' are all dropped.
            game.Type(" !~\u00e4a#b");
            Assert.Equal("a#b", Simulation.Players[0].Name);
            game.Press(Keys.Back, '\b');
            Assert.Equal("a#", Simulation.Players[0].Name);
            // 'a#' plus c to j makes ten characters, so the ninth letter typed, 'k', is refused.
            game.Type("cdefghijk");
            Assert.Equal("a#cdefghij", Simulation.Players[0].Name);
        }

        [Fact]
        public void TabStaysOnAnEmptyNameWithAnErrorAndGoesFromTheStartButtonBackToTheFirstName()
        {
            game.Run(4.5);
            // Tab on the still empty first name leaves the focus there and adds the error effect.
            game.Type("\t");
            Assert.Contains(EffectManager.Effects, effect => effect is ShortErrorMessage);
            // 'a' fills the first name, and each tab after a, b and c moves on one field. The tab
            // after d reaches the start button, and the next one wraps to the first name, where
            // 'x' makes 'ax'.
            game.Type("a\tb\tc\td\t\tx");
            Assert.Equal(new[] { "ax", "b", "c", "d" }, Simulation.Players.Select(p => p.Name));
        }

        [Fact]
        public void RotateKeysStepTheFocusByAngleAndOfferOnlyCustomersWantingTheCarriedFood()
        {
            var simulation = new Simulation(false, new Rectangle(20, 20, Game.Width - 40, Game.Height - 40));
            var player = Simulation.Players[0];
            simulation.Positions[player] = new Vector2(600, 350);
            simulation.Positions[Simulation.Players[1]] = new Vector2(800, 300);
            simulation.Positions[Simulation.Players[2]] = new Vector2(650, 150);
            simulation.Positions[Simulation.Players[3]] = new Vector2(400, 200);
            var wanted = TestGame.AddCustomer(simulation, 0, 700);
            var other = TestGame.AddCustomer(simulation, 1, 450);

            var start = simulation.PlayerFocus[player];
            // Turns each anchor's bearing into a clockwise gap after the start focus, in (0, 2π].
            // An anchor a quarter turn on gets π/2, and the start focus itself gets 2π, so it
            // sorts last.
            Func<GameObject, double> clockwise = anchor =>
            {
                var angle = Angle(simulation, player, anchor) - Angle(simulation, player, start);
                return angle <= 0 ? angle + MathHelper.TwoPi : angle;
            };
            var expected = simulation.Anchors.Where(a => a != player && !(a is Customer)).OrderBy(clockwise).ToList();
            // expected.Count right turns visit each anchor once and end back on the start focus.
            Assert.Equal(expected, Steer(simulation, player, player.RotateRightKey, expected.Count));
            // From the start focus, last in the ring, one left turn goes back to the anchor before
            // it.
            Assert.Equal(expected[expected.Count - 2], Steer(simulation, player, player.RotateLeftKey, 1)[0]);

            // Carrying food 0 adds the customer who wants it to the ring, so one extra turn covers
            // the longer loop, while the food-1 customer never appears.
            simulation.HasCoin[player] = 0;
            var offered = Steer(simulation, player, player.RotateRightKey, expected.Count + 1);
            Assert.Contains(wanted, offered);
            Assert.DoesNotContain(other, offered);
        }

        [Fact]
        public void NothingMovesInTheCountdownThenACustomerComesAndLeavesWhenItsPatienceEnds()
        {
            var simulation = StartMatch(0);
            var before = Simulation.Players.Select(p => simulation.Positions[p]).ToList();
            Run(simulation, 9, 0.1);
            Assert.Equal(before, Simulation.Players.Select(p => simulation.Positions[p]));
            Assert.Empty(simulation.Customers);

            // Half a second more ends the countdown: players move, and exactly one customer is
            // present.
            Run(simulation, 0.5);
            Assert.NotEqual(before, Simulation.Players.Select(p => simulation.Positions[p]));
            var customer = Assert.Single(simulation.Customers);
            // One second short of its patience the customer stays; half a second past it, it has
            // left both lists.
            Run(simulation, customer.ToleranceDuration - 1);
            Assert.Contains(customer, simulation.Customers);
            Run(simulation, 1.5);
            Assert.DoesNotContain(customer, simulation.Customers);
            Assert.DoesNotContain(customer, simulation.Anchors);
        }

        [Fact]
        public void TwoSecondsAtACounterSwapTheFoodAndLeavingItStartsTheWaitAgain()
        {
            var simulation = StartMatch(9.5);
            var player = Simulation.Players[0];
            // Carrying food 1 at counter 0 swaps it for food 0 after two uninterrupted seconds
            // there.
            simulation.HasCoin[player] = 1;
            StandAt(simulation, player, Simulation.Sources[0]);
            Run(simulation, 1.5);
            // One frame away from the counter restarts its timer, so 1.5 seconds of the second
            // visit are not enough, while 2.1 are.
            simulation.Positions[player] = new Vector2(600, 350);
            Run(simulation, 0.05);
            StandAt(simulation, player, Simulation.Sources[0]);
            Run(simulation, 1.5);
            Assert.Equal(1, simulation.HasCoin[player]);
            Run(simulation, 0.6);
            Assert.Equal(0, simulation.HasCoin[player]);
            Assert.Same(Simulation.Sources[0], player.Source);
        }

        [Fact]
        public void RivalsBounceAndDropTheFoodBackToItsCounterWhileTeammatesPassThrough()
        {
            var simulation = StartMatch(9.5);
            Player player = Simulation.Players[0], mate = Simulation.Players[1], rival = Simulation.Players[2];
            simulation.Positions[player] = new Vector2(600, 350);
            simulation.Positions[rival] = new Vector2(640, 350);
            simulation.Positions[mate] = new Vector2(560, 380);
            simulation.PlayerVelocities[player] = new Vector2(100, 0);
            simulation.PlayerVelocities[rival] = new Vector2(-100, 0);
            simulation.HasCoin[player] = 0;
            player.Source = Simulation.Sources[0];
            simulation.HasCoin[mate] = 1;

            Run(simulation, 0.01, 0.01);
            Assert.True(simulation.PlayerVelocities[player].X < 0);
            Assert.True(simulation.PlayerVelocities[rival].X > 0);
            // The player loses its food to the rival's hit, while the mate keeps food 1.
            Assert.Equal(-1, simulation.HasCoin[player]);
            Assert.Equal(1, simulation.HasCoin[mate]);
            Assert.Contains(EffectManager.Effects, effect => effect is FireworksEffect);
            var flight = EffectManager.Effects.OfType<SourceTargetEffect>().Single();
            Assert.Equal(simulation.Positions[Simulation.Sources[0]], flight.TargetPositionGetter());
        }

        [Fact]
        public void ATieGoesToTeamTwoOnceTimeIsUpAndTheMatchEndsAfterTheOutro()
        {
            var simulation = StartMatch(0);
            // With a 3–3 tie, the run covers the 9.4-second countdown, the whole match and half a
            // second more: team 2 is declared once, but the match has not ended yet.
            simulation.TeamScore[1] = simulation.TeamScore[2] = 3;
            var winners = new List<int>();
            var ended = 0;
            simulation.OnTeamWon += (sender, e) => winners.Add(e.Team);
            simulation.OnSimulationEnded += (sender, e) => ended++;
            Run(simulation, 9.4 + Simulation.MaxGameDuration + 0.5, 0.1);
            Assert.Equal(new[] { 2 }, winners);
            Assert.Equal(0, ended);
            // 1.5 seconds later the outro is over and the end is reported, without a second
            // winner.
            Run(simulation, 1.5, 0.1);
            Assert.Equal(new[] { 2 }, winners);
            Assert.NotEqual(0, ended);
        }

        private Simulation StartMatch(double seconds)
        {
            var simulation = new Simulation(true, new Rectangle(20, 20, Game.Width - 40, Game.Height - 40));
            Run(simulation, seconds, 0.1);
            return simulation;
        }

        private void Run(Simulation simulation, double seconds, double step = 0.05)
        {
            for (double time = 0; time < seconds; time += step)
            {
                simulation.Update(game.Tick(step));
            }
        }

        private List<GameObject> Steer(Simulation simulation, Player player, Keys key, int presses)
        {
            var focuses = new List<GameObject>();
            for (int i = 0; i < presses; ++i)
            {
                game.Hold(key);
                Run(simulation, 0.05);
                game.Release(key);
                Run(simulation, 0.05);
                focuses.Add(simulation.PlayerFocus[player]);
            }
            return focuses;
        }

        private static void StandAt(Simulation simulation, Player player, GameObject counter)
        {
            simulation.Positions[player] = simulation.Positions[counter] + new Vector2(0, 1);
            simulation.PlayerVelocities[player] = Vector2.Zero;
            simulation.PlayerFocus[player] = counter;
        }

        private static double Angle(Simulation simulation, Player player, GameObject anchor)
        {
            var direction = simulation.Positions[anchor] - simulation.Positions[player];
            return Math.Atan2(direction.Y, direction.X);
        }
    }
}
