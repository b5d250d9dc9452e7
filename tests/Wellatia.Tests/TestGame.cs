using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Wellatia.Screens;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Wellatia.Tests
{
    /// <summary>
    /// The real Game in a window, stepped with chosen frame times. A key press goes in as
    /// MonoGame's SDL platform puts in a key event: the key joins the keyboard state that
    /// Keyboard.GetState() reads, and the window raises KeyDown and TextInput.
    /// </summary>
    public sealed class TestGame : Game
    {
        const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        private readonly List<Keys> heldKeys;
        private TimeSpan total;

        public TestGame()
        {
            // Screens of an earlier test's game may still listen to the static input events.
            typeof(EventInput).GetField("CharEntered", hidden).SetValue(null, null);
            typeof(EventInput).GetField("KeyDown", hidden).SetValue(null, null);
            EffectManager.Effects.Clear();
            // Disposing a game shuts OpenAL down but leaves the sound system marked as started.
            var soundState = typeof(SoundEffect).GetField("_systemState", hidden);
            soundState.SetValue(null, Enum.ToObject(soundState.FieldType, 0));
            heldKeys = (List<Keys>)typeof(Keyboard).GetField("_keys", hidden).GetValue(null);
            RunOneFrame();
        }

        public Simulation Simulation
        {
            get { return (Simulation)typeof(GameScreen).GetField("simulation", hidden).GetValue(CurrentScreen); }
        }

        public void Run(double seconds, double step = 0.05)
        {
            for (double time = 0; time < seconds; time += step)
            {
                var gameTime = Tick(step);
                Update(gameTime);
                Draw(gameTime);
            }
        }

        public GameTime Tick(double step)
        {
            total += TimeSpan.FromSeconds(step);
            return new GameTime(total, TimeSpan.FromSeconds(step));
        }

        public void Hold(Keys key, char character = '\0')
        {
            heldKeys.Add(key);
            Raise("OnKeyDown", new InputKeyEventArgs(key));
            if (character != '\0')
            {
                Raise("OnTextInput", new TextInputEventArgs(character, key));
            }
        }

        public void Release(Keys key)
        {
            heldKeys.Remove(key);
        }

        public void Press(Keys key, char character = '\0')
        {
            Hold(key, character);
            Run(0.05);
            Release(key);
            Run(0.05);
        }

        public void Type(string text)
        {
            foreach (var character in text)
            {
                Press(Keys.None, character);
            }
        }

        /// <summary>
        /// Runs the intro and types the four names with Tab after each, ending on the start button.
        /// </summary>
        public void EnterNames(params string[] names)
        {
            Run(4.5);
            Type(string.Join("\t", names) + "\t");
        }

        public static Customer AddCustomer(Simulation simulation, int coinType, float x)
        {
            var customer = new Customer { CoinType = coinType, ToleranceDuration = 100 };
            simulation.Positions[customer] = new Vector2(x, Simulation.CustomerY + 52);
            simulation.Customers.Add(customer);
            simulation.Anchors.Add(customer);
            return customer;
        }

        private void Raise(string method, object args)
        {
            typeof(GameWindow).GetMethod(method, hidden).Invoke(Window, new[] { args });
        }
    }
}
