/*
 * Drives a whole TestGame through its screens with stepped frame times and simulated key presses,
 * checking which screen is current and what the match records. Each test builds a fresh game.
 * Every Press runs two 0.05-second frames, one held and one released, so both the press and any
 * screen switch it triggers have happened by the time Press returns.
 */
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Wellatia.Screens;
using Xunit;

namespace Wellatia.Tests
{
    public class JobTests
    {
        [Fact]
        public void IntroEndsInNameEntryOnceTheJingleHasPlayed()
        {
            using var game = new TestGame();
            // The intro is still showing at 3.5 seconds and has handed over by 4.5.
            game.Run(3.5);
            Assert.IsType<zentaRioScreen>(game.CurrentScreen);
            game.Run(1);
            Assert.IsType<NameInputScreen>(game.CurrentScreen);
        }

        [Fact]
        public void FourNamesAndEnterOnTheStartButtonStartTheMatchWithThem()
        {
            using var game = new TestGame();
            game.EnterNames("Anna", "Ben", "Cleo", "Dan");
            Assert.IsType<NameInputScreen>(game.CurrentScreen);
            game.Press(Keys.Enter, '\r');
            Assert.IsType<GameScreen>(game.CurrentScreen);
            Assert.Equal(new[] { "Anna", "Ben", "Cleo", "Dan" }, Simulation.Players.Select(p => p.Name));
        }

        [Fact]
        public void PlayerSteeredToACounterFetchesAndServesACustomerForTheTeam()
        {
            using var game = new TestGame();
            game.EnterNames("Anna", "Ben", "Cleo", "Dan");
            game.Press(Keys.Enter, '\r');
            // 9.5 seconds takes the match past its opening countdown, during which nothing moves.
            game.Run(9.5);
            var simulation = game.Simulation;
            var anna = Simulation.Players[0];
            SteerTo(game, simulation, anna, Simulation.Sources[0]);
            game.Run(4);
            // HasCoin 0 means carrying the food of counter 0; -1 means carrying nothing.
            Assert.Equal(0, simulation.HasCoin[anna]);

            var customer = TestGame.AddCustomer(simulation, 0, 300);
            var before = simulation.TeamScore[1];
            SteerTo(game, simulation, anna, customer);
            game.Run(4);
            // Player 0's delivery counts for team 1 and adds the price of food type 0.
            Assert.Equal(before + Simulation.Prices[0], simulation.TeamScore[1]);
            Assert.Equal(-1, simulation.HasCoin[anna]);
            Assert.DoesNotContain(customer, simulation.Customers);
        }

        [Fact]
        public void WinScreenShowsTheWinnerAndAKeyLeadsToANewNameEntry()
        {
            using var game = new TestGame();
            game.EnterNames("Anna", "Ben", "Cleo", "Dan");
            game.Press(Keys.Enter, '\r');
            game.Simulation.TeamScore[1] = 5;
            // Runs past the match length plus time for the outro and the switch, in coarser
            // 0.1-second frames.
            game.Run(Simulation.MaxGameDuration + 12, 0.1);
            var winScreen = Assert.IsType<WinScreen>(game.CurrentScreen);
            Assert.Equal(1, winScreen.WinningTeam);
            // A second Reset without a key press subscribes twice; one key still ends the screen.
            winScreen.Reset();
            game.Press(Keys.Space, ' ');
            Assert.IsType<NameInputScreen>(game.CurrentScreen);
            Assert.All(Simulation.Players, p => Assert.Equal("", p.Name));
        }

        static void SteerTo(TestGame game, Simulation simulation, Player player, GameObject target)
        {
            // Stops turning once the target is in focus, giving up after 20 right turns.
            for (int i = 0; i < 20 && simulation.PlayerFocus[player] != target; ++i)
            {
                game.Press(player.RotateRightKey);
            }
            Assert.Same(target, simulation.PlayerFocus[player]);
        }
    }
}
