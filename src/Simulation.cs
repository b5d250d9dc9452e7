/*
 * Runs a four-player, two-team game on a fixed field. Players steer toward a chosen anchor, fetch
 * items from three sources and hand them to timed customers for points, and contact with an
 * opponent knocks an item loose. LoadContent must run first, because the constructor and Update
 * read the textures it loads. Update advances one shared clock, spawns and expires customers,
 * moves players, then resolves pick-ups, deliveries and collisions, and Draw renders the same
 * state. Per-object state lives in dictionaries keyed by the static Player and Source objects, the
 * wait spots and the customers, and Positions is shared by every kind. With fullGame off, players
 * never move, nothing is scored and the intro, HUD, wait spots and customers are not drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
namespace Wellatia {
    /// <summary>
    /// Static members hold the tuning values and the four players and three sources shared by every
    /// instance; instance members hold one match's state.
    /// </summary>
    public class Simulation {
        /// <summary>
        /// Radii in pixels used for reach and collision distances; CustomerRadius also sizes the
        /// square the customer sprite is drawn into.
        /// </summary>
        public static int CustomerRadius = 32;
        public static int PlayerRadius = 32;
        /// <summary>
        /// SourceY is the sources' height below bounds.Top and also the top wall offset in the
        /// collision pass; CustomerY is the bottom wall offset and the row used for wait spots and
        /// customers.
        /// </summary>
        public static int SourceY = 125;
        public static int CustomerY = 92 + 468;

        /// <summary>
        /// Horizontal offsets of the three sources from bounds.Left, indexed like Sources and
        /// Prices.
        /// </summary>
        public static int[] SourceX = new int[] { 115, 640, 1160 };
        /// <summary>
        /// Rotation origin inside the player sprite, passed as the origin when the sprite is drawn.
        /// </summary>
        public static Vector2 PlayerPivot = new Vector2(36, 56);

        /// <summary>
        /// Masses for the elastic collision formula; with both players at 1, their velocity
        /// components along the line of impact simply swap.
        /// </summary>
        public static float PlayerMass = 1;
        public static float BaseMass = 100;

        /// <summary>
        /// Seconds a player must stay in range to pick up or hand over an item, and seconds of
        /// contact before an item is lost; a limit of 0 is passed on the first contact frame
        /// because the test is strictly greater.
        /// </summary>
        public static float SecondsToFetchCoin = 2;
        public static float SecondsToDropCoin = 1;
        public static float SecondsToLoseCoin = 0;
        /// <summary>
        /// Reach in pixels measured between edges: for a source it is the distance to its center
        /// minus PlayerRadius, for a customer it also subtracts CustomerRadius.
        /// </summary>
        public static float BaseRange = 3;
        public static float PlayerRange = 10;

        public static int InitialCoins = 10;
        /// <summary>
        /// Number of item types; it sizes Sources, Prices and coinTextures, and item indices run
        /// from 0 to this minus 1.
        /// </summary>
        public static int SourceBaseCount = 3;

        /// <summary>
        /// Spawn gaps are drawn uniformly from [MinCustomerSpawn, MaxCustomerSpawn) seconds, and
        /// patience starts at MinCustomerVanish with a spread that Update scales by price.
        /// MaxGameDuration is the match length in seconds, counted after the intro.
        /// </summary>
        public static float MinCustomerSpawn = 2;
        public static float MaxCustomerSpawn = 4;
        public static float MinCustomerVanish = 12;
        public static float MaxCustomerVanish = 16;
        public static float MaxGameDuration = 180;

        /// <summary>
        /// Position of every object, keyed by the object itself; customer entries are never
        /// removed, so a focus still pointing at a departed customer still resolves.
        /// </summary>
        public Dictionary<GameObject, Vector2> Positions = new Dictionary<GameObject, Vector2>();
        /// <summary>
        /// Per-player velocity in pixels per second, integrated in Update.
        /// </summary>
        public Dictionary<GameObject, Vector2> PlayerVelocities = new Dictionary<GameObject, Vector2>();
        /// <summary>
        /// The anchor each player steers toward and faces; it starts at the wait spot in that
        /// player's column.
        /// </summary>
        public Dictionary<GameObject, GameObject> PlayerFocus = new Dictionary<GameObject, GameObject>();
        /// <summary>
        /// One timer serves both fetching and delivering, and it resets whenever the player is in
        /// range of neither action.
        /// </summary>
        public Dictionary<GameObject, float> PlayerBaseDuration = new Dictionary<GameObject, float>();
        public Dictionary<GameObject, float> PlayerCollisionDuration = new Dictionary<GameObject, float>();
        /// <summary>
        /// -1 means empty-handed; any other value is the item type carried, used to index
        /// coinTextures and Prices.
        /// </summary>
        public Dictionary<GameObject, int> HasCoin = new Dictionary<GameObject, int>();
        /// <summary>
        /// Everything a player can switch focus to: players, wait spots, customers and, in a full
        /// game, the sources. The collision pass walks this list too.
        /// </summary>
        public List<GameObject> Anchors = new List<GameObject>();
        public List<GameObject> WaitSpots = new List<GameObject>();
        public List<Customer> Customers = new List<Customer>();
        private bool fullGame;
        private Rectangle bounds;
        private static Texture2D playerTexture, customerTexture, blankTexture, waitTexture, thinkTexture, hatTexture;
        private static Texture2D[] coinTextures = new Texture2D[SourceBaseCount];
        private static SpriteFont font, bigFont;
        /// <summary>
        /// Shared across instances, so every Simulation keys its dictionaries by the same four
        /// Player objects, and the Source stored on each player carries over.
        /// </summary>
        public static Player[] Players = new Player[4];
        public static Source[] Sources = new Source[SourceBaseCount];
        public static int[] Prices = new int[SourceBaseCount];
        /// <summary>
        /// Indices 1 and 2 are the team colors; index 0 is the accent for the timer, the customer
        /// rings and the collision rings.
        /// </summary>
        public static Color[] TeamColors = new Color[3];

        /// <summary>
        /// Indexed by team number, so index 0 stays unused.
        /// </summary>
        public int[] TeamScore = new int[3];

        /// <summary>
        /// animationTime starts at minus introDuration, so play begins when it reaches 0. The rates
        /// are in pixels per second squared and maxSpeed is in pixels per second.
        /// </summary>
        const float introDuration = 9.379f;
        const float outroDuration = 1.5f;
        const float accelRate = 1000;
        const float brakeRate = 500;
        const float maxSpeed = 300;

        /// <summary>
        /// Keyboard snapshot from the last completed Update, used to detect presses rather than
        /// holds.
        /// </summary>
        KeyboardState previousState;
        /// <summary>
        /// 0 while the match runs; set to 1 or 2 once time is up.
        /// </summary>
        int winningTeam = 0;

        public event EventHandler<TeamWonEventArgs> OnTeamWon;
        public event EventHandler OnSimulationEnded;

        /// <summary>
        /// Builds one Source per item type, the price table and four players, two per team, each
        /// with its own pair of focus keys.
        /// </summary>
        static Simulation() {
            for (int i = 0; i < SourceBaseCount; ++i) {
                Sources[i] = new Source { CoinType = i };
            }

            // Indexed by item type; Update also scales customer patience by these values.
            Prices[0] = 4;
            Prices[1] = 1;
            Prices[2] = 2;

            Players[0] = new Player {
                Team = 1, RotateLeftKey = Keys.LeftControl, RotateRightKey = Keys.LeftAlt, Name = ""
            };

            Players[1] = new Player {
                Team = 1, RotateLeftKey = Keys.M, RotateRightKey = Keys.OemComma, Name = ""
            };

            Players[2] = new Player {
                Team = 2, RotateLeftKey = Keys.Left, RotateRightKey = Keys.Down, Name = ""
            };

            Players[3] = new Player {
                Team = 2, RotateLeftKey = Keys.Divide, RotateRightKey = Keys.Multiply, Name = ""
            };

            TeamColors[0] = new Color(.92f, .86f, 0f);
            TeamColors[1] = new Color(1f, .61f, 0f);
            TeamColors[2] = new Color(0.48f, 0.7f, 0.1f);
        }
        /// <summary>
        /// Places the sources and players, creates four wait spots and points each player at the
        /// spot in its column. It reads waitTexture, so LoadContent must already have run. Example
        /// with bounds 0,0,1280,720: players start at x = 256, 512, 768 and 1024, all at y = 360.
        /// </summary>
        public Simulation(bool fullGame, Rectangle bounds) {
            this.fullGame = fullGame;
            this.bounds = bounds;
            for (int i = 0; i < SourceBaseCount; ++i) {
                Positions[Sources[i]] = new Vector2(bounds.Left + SourceX[i], bounds.Top + SourceY);
            }
            
            TeamScore[1] = 0;
            TeamScore[2] = 0;

            PlayerVelocities[Players[0]] = new Vector2();
            PlayerVelocities[Players[1]] = new Vector2();
            PlayerVelocities[Players[2]] = new Vector2();
            PlayerVelocities[Players[3]] = new Vector2();

            PlayerBaseDuration[Players[0]] = 0;
            PlayerBaseDuration[Players[1]] = 0;
            PlayerBaseDuration[Players[2]] = 0;
            PlayerBaseDuration[Players[3]] = 0;

            PlayerCollisionDuration[Players[0]] = 0;
            PlayerCollisionDuration[Players[1]] = 0;
            PlayerCollisionDuration[Players[2]] = 0;
            PlayerCollisionDuration[Players[3]] = 0;

            HasCoin[Players[0]] = -1;
            HasCoin[Players[1]] = -1;
            HasCoin[Players[2]] = -1;
            HasCoin[Players[3]] = -1;

            Positions[Players[0]] = new Vector2(bounds.Left + 1 * bounds.Width / 5f, bounds.Top + bounds.Height / 2f);
            Positions[Players[1]] = new Vector2(bounds.Left + 2 * bounds.Width / 5f, bounds.Top + bounds.Height / 2f);
            Positions[Players[2]] = new Vector2(bounds.Left + 3 * bounds.Width / 5f, bounds.Top + bounds.Height / 2f);
            Positions[Players[3]] = new Vector2(bounds.Left + 4 * bounds.Width / 5f, bounds.Top + bounds.Height / 2f);

            WaitSpots.Add(new GameObject());
            WaitSpots.Add(new GameObject());
            WaitSpots.Add(new GameObject());
            WaitSpots.Add(new GameObject());

            // Wait spots sit at CustomerY minus half the wait texture's height, and this height is
            // not offset by bounds.Top.
            Positions[WaitSpots[0]] = new Vector2(bounds.Left + 1 * bounds.Width / 5f, CustomerY - waitTexture.Height / 2);
            Positions[WaitSpots[1]] = new Vector2(bounds.Left + 2 * bounds.Width / 5f, CustomerY - waitTexture.Height / 2);
            Positions[WaitSpots[2]] = new Vector2(bounds.Left + 3 * bounds.Width / 5f, CustomerY - waitTexture.Height / 2);
            Positions[WaitSpots[3]] = new Vector2(bounds.Left + 4 * bounds.Width / 5f, CustomerY - waitTexture.Height / 2);

            PlayerFocus[Players[0]] = WaitSpots[0];
            PlayerFocus[Players[1]] = WaitSpots[1];
            PlayerFocus[Players[2]] = WaitSpots[2];
            PlayerFocus[Players[3]] = WaitSpots[3];

            // This order sets the fallback in focus switching: when the current focus cannot be
            // found, the first anchor that is not the player is taken.
            Anchors.AddRange(Players);
            Anchors.AddRange(WaitSpots);
            if (fullGame) {
                Anchors.AddRange(Sources);
            }
            // nextCustomerSpawnTime is still 0 here, so the first customer appears on the first
            // update after the clock passes 0.
            animationTime = -introDuration;
        }

        /// <summary>
        /// Schedules the next spawn; the customer itself is created in Update. Example: at
        /// animationTime 50 with a random draw of 0.5, the next spawn is at 50 + 2 + 2 * 0.5 = 53.
        /// During the intro the schedule counts from 0.
        /// </summary>
        private void SpawnCustomer() {
            var random = new Random((int)DateTime.Now.TimeOfDay.TotalMilliseconds);
            nextCustomerSpawnTime = Math.Max(0, animationTime) + MinCustomerSpawn + (MaxCustomerSpawn - MinCustomerSpawn) * (float)random.NextDouble();
        }
        
        public void Stop() {
        }
        /// <summary>
        /// Loads the shared static textures and fonts and builds a 1x1 white texture that DrawLine
        /// stretches into lines. Must run before any Simulation is constructed.
        /// </summary>
        public static void LoadContent(GraphicsDevice device, ContentManager content) {
            playerTexture = content.Load<Texture2D>("service");
            customerTexture = content.Load<Texture2D>("customer");
            waitTexture = content.Load<Texture2D>("wait");
            thinkTexture = content.Load<Texture2D>("thinkcloud");
            hatTexture = content.Load<Texture2D>("hat");
            coinTextures[0] = content.Load<Texture2D>("burger");
            coinTextures[1] = content.Load<Texture2D>("fries");
            coinTextures[2] = content.Load<Texture2D>("hotdog");
            blankTexture = new Texture2D(device, 1, 1, false, SurfaceFormat.Color);
            blankTexture.SetData<Color>(new[] { Color.White });
            font = content.Load<SpriteFont>("Small");
            bigFont = content.Load<SpriteFont>("BigFont");
        }
        private float animationTime;

        /// <summary>
        /// Advances one frame in a fixed order: clock, customer spawn and expiry, end-of-match
        /// check, intro gate, steering and focus keys, movement with pick-up and delivery,
        /// collision passes, bounds clamp, then the keyboard snapshot.
        /// </summary>
        public void Update(GameTime gameTime) {
            var keyboardState = Keyboard.GetState();

            animationTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Places the new customer in the widest free horizontal gap. Existing customer x
            // values plus both edges, inset by CustomerRadius, are sorted and the largest neighbor
            // distance wins. The x is then a random point in that gap, kept one texture width from
            // each side. Example with bounds 0..1280, no customers and a 64 px wide texture: the
            // edges are 32 and 1248, the gap is 1216, and x = 96 + 1088 * random.
            if (animationTime > nextCustomerSpawnTime) {
                var r = new Random((int)DateTime.Now.TimeOfDay.TotalMilliseconds);
                var customerPositions = Customers.Select(customer => Positions[customer].X).ToList();
                customerPositions.Add(bounds.Left + CustomerRadius);
                customerPositions.Add(bounds.Width + bounds.Left - CustomerRadius);
                customerPositions.Sort();
                float maxDistance = float.MinValue;
                float xPosition = 0;
                for (int i = 0; i < customerPositions.Count - 1; ++i) {
                    var dist = customerPositions[i + 1] - customerPositions[i];
                    if (dist > maxDistance) {
                        maxDistance = dist;
                        xPosition = customerPositions[i] + customerTexture.Width + (dist - customerTexture.Width * 2) * (float)r.NextDouble();
                    }
                }
                var c = new Customer();
                c.BirthTime = animationTime;
                // r.Next(0, 7) gives 0 to 6: 0 picks item 0 (1 in 7), 1 or 2 pick item 2 (2 in 7),
                // and 3 to 6 pick item 1 (4 in 7), so the priciest item is the rarest.
                var ct = r.Next(0, 7);
                c.CoinType = ct == 0 ? 0 : ct <= 2 ? 2 : 1;
                // Patience is MinCustomerVanish plus price times the vanish spread times a random
                // fraction: 12 to 28 seconds for item 0 (price 4) and 12 to 16 seconds for item 1
                // (price 1).
                c.ToleranceDuration = MinCustomerVanish + Prices[c.CoinType] * (MaxCustomerVanish - MinCustomerVanish) * (float)r.NextDouble();
                Positions[c] = new Vector2(xPosition, CustomerY + customerTexture.Height/2f + 20);
                Customers.Add(c);
                Anchors.Add(c);

                // Schedules the following spawn, counted from now.
                SpawnCustomer();
            }
            // Loops over a copy because expired customers are removed during the loop; removing
            // them from Anchors also stops players from switching to them.
            foreach (var c in Customers.ToList()) {
                if (c.BirthTime + c.ToleranceDuration < animationTime) {
                    Customers.Remove(c);
                    Anchors.Remove(c);
                }
            }
                
            // When time runs out, the winner is chosen once, a tie goes to team 2, and this update
            // stops early. Later updates carry on with winningTeam set.
            if (fullGame && animationTime > MaxGameDuration && winningTeam == 0) {
                winningTeam = 2;
                if (TeamScore[1] > TeamScore[2]) winningTeam = 1;
                if(OnTeamWon!=null)OnTeamWon(this, new TeamWonEventArgs(winningTeam));
                return;
            }
            // Raised on every update after the outro delay, not only once, as long as a handler is
            // attached.
            if (fullGame && animationTime > MaxGameDuration + outroDuration && OnSimulationEnded != null) {
                OnSimulationEnded(this, EventArgs.Empty);
            }
            // During the intro nothing moves and the focus keys are ignored.
            if (fullGame && animationTime < 0) {
                return;
            }

            foreach (var player in Players) {
                var playerVelocity = PlayerVelocities[player];
                // Unit direction from the player toward its focused anchor.
                var target = Positions[PlayerFocus[player]] - Positions[player];
                
                target.Normalize();
                
                var playerDirection = playerVelocity;
                if (playerDirection.Length() > 0) playerDirection.Normalize();

                // Friction first, then thrust. Speed drops by brakeRate * dt along the current
                // heading, clamped to zero rather than reversing, then grows by accelRate * dt
                // toward the focus and is capped at maxSpeed. At 60 frames per second that is
                // about 8.3 off and 16.7 on per frame. Outside a full game the velocity stays at
                // its initial zero.
                if (fullGame) {
                    var subtract = playerDirection * (float) gameTime.ElapsedGameTime.TotalSeconds * brakeRate;
                    if (playerVelocity.Length() < subtract.Length())
                        playerVelocity = new Vector2();
                    else
                        playerVelocity -= subtract;
                    playerVelocity = playerVelocity + target * (float)gameTime.ElapsedGameTime.TotalSeconds * accelRate;
                    if (playerVelocity.Length() > maxSpeed) { playerVelocity.Normalize(); playerVelocity *= maxSpeed; }
                }

                // Only the frame on which a key goes down counts, found by comparing with the
                // previous snapshot.
                var left = keyboardState.IsKeyDown(player.RotateLeftKey) && !previousState.IsKeyDown(player.RotateLeftKey);
                var right = keyboardState.IsKeyDown(player.RotateRightKey) && !previousState.IsKeyDown(player.RotateRightKey);

                // Orders every other anchor by its angle from the current focus direction, as seen
                // from the player, and steps to the next anchor in that order.
                if (left || right) {
                    var playerFocus = PlayerFocus[player];
                    var angles = new List<KeyValuePair<double, GameObject>>();
                    var focusTarget = Positions[playerFocus] - Positions[player];
                    focusTarget.Normalize();
                    foreach (var anchor in Anchors.Where(a => a != player)) {
                        var anchorTarget = Positions[anchor] - Positions[player];
                        anchorTarget.Normalize();

                        // The difference of two Atan2 results lies between -2π and 2π and is not
                        // wrapped, so anchors are ordered by this raw difference.
                        var angle = Math.Atan2(anchorTarget.Y, anchorTarget.X) - Math.Atan2(focusTarget.Y, focusTarget.X);
                        angles.Add(new KeyValuePair<double, GameObject>(angle, anchor));
                    }

                    var sorted = angles.ToList();
                    sorted.Sort((a, b) => a.Key.CompareTo(b.Key));

                    // An empty-handed player cannot pick customers; a carrying player can pick
                    // only customers who want the carried item. Anchors that are not customers
                    // stay selectable either way.
                    if (HasCoin[player] == -1) {
                        sorted = sorted.Where(kvp => !(kvp.Value is Customer)).ToList();
                    }
                    else {
                        sorted = sorted.Where(kvp => !(kvp.Value is Customer && (kvp.Value as Customer).CoinType != HasCoin[player])).ToList();
                    }

                    // Doubling the list lets the step past the last entry wrap around to the
                    // first; reversing it makes the left key walk the order backward.
                    sorted.AddRange(sorted.ToList());
                    if (left) sorted.Reverse();

                    // If the current focus was filtered out or has left Anchors, SkipWhile
                    // consumes everything and the default pair has a null Value, so the first
                    // anchor other than the player is taken instead.
                    var newTarget = sorted.SkipWhile(a => a.Value != playerFocus).Skip(1).FirstOrDefault();
                    PlayerFocus[player] = newTarget.Value ?? Anchors.Where(a => a != player).First();
                }

                PlayerVelocities[player] = playerVelocity;
            }

            // Integrates position by velocity * dt, clamps it to bounds, then finds the nearest
            // source and the nearest customer by edge distance.
            foreach (var player in Players) {
                var playerDirection = PlayerVelocities[player];
                var position = Positions[player];
                position = position + playerDirection * (float)gameTime.ElapsedGameTime.TotalSeconds;
                position.X = Math.Max(Math.Min(position.X, bounds.Right), bounds.Left);
                position.Y = Math.Max(Math.Min(position.Y, bounds.Bottom), bounds.Top);
                Positions[player] = position;
                Source minBase = null;
                Customer minCustomer = null;
                float minBaseDistance = float.MaxValue;
                float minCustomerDistance = float.MaxValue;
                for (int i = 0; i < SourceBaseCount; ++i) {
                    var diff = Positions[Sources[i]] - position;
                    var dist = diff.Length() - PlayerRadius;
                    if (dist < minBaseDistance) {
                        minBaseDistance = dist;
                        minBase = Sources[i];
                    }
                }
                foreach (var customer in Customers) {
                    var diff = Positions[customer] - position;
                    var dist = diff.Length() - PlayerRadius - CustomerRadius;
                    if (dist < minCustomerDistance) {
                        minCustomerDistance = dist;
                        minCustomer = customer;
                    }
                }
                // Pick-up needs the nearest source in range while not already holding its item.
                // Holding a different item is allowed, and the new item replaces it once the timer
                // passes SecondsToFetchCoin. The source is stored on the player so a lost item can
                // fly back to it.
                if (fullGame && minBaseDistance <= BaseRange && HasCoin[player] != minBase.CoinType) {
                    PlayerBaseDuration[player] += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (PlayerBaseDuration[player] > SecondsToFetchCoin) {
                        HasCoin[player] = minBase.CoinType;
                        PlayerBaseDuration[player] = 0;
                        player.Source = minBase;
                    }
                }
                else if (fullGame && minCustomerDistance <= BaseRange && HasCoin[player] == minCustomer.CoinType) {
                    PlayerBaseDuration[player] += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (PlayerBaseDuration[player] > SecondsToDropCoin) {
                        var amount = Prices[minCustomer.CoinType];
                        PlayerBaseDuration[player] = 0;
                        TeamScore[player.Team] += amount;
                        HasCoin[player] = -1;
                        Customers.Remove(minCustomer);
                        Anchors.Remove(minCustomer);
                        var effect = EffectManager.Add<Effects.SourceTargetEffect>(TimeSpan.FromSeconds(1));
                        // The price label rises 100 px from the delivery spot over one second; the
                        // positions are copied into locals, so the label does not follow the
                        // player.
                        Vector2 source = Positions[player], target = source - new Vector2(0, 100);
                        effect.SourcePositionGetter = () => { return source; };
                        effect.TargetPositionGetter = () => { return target; };
                        Color color = TeamColors[player.Team];
                        effect.DrawCall = (spriteBatch, pos) => {
                            string text = amount + "$";
                            Vector2 origin = bigFont.MeasureString(text) / 2;
                            spriteBatch.DrawString(bigFont, text, pos + Vector2.One - origin, Color.Black, 0f, Vector2.Zero, 1f, SpriteEffects.None, .5f);
                            spriteBatch.DrawString(bigFont, text, pos - origin, color, 0f, Vector2.Zero, 1f, SpriteEffects.None, .5f);
                        };
                    }
                }
                else {
                    // Leaving range of both actions restarts the timer, so pick-up and delivery
                    // each need uninterrupted time.
                    PlayerBaseDuration[player] = 0;
                }
            }

            // Three relaxation passes let a later pass correct pushes made by an earlier one. Only
            // players of opposite teams react to each other; every other anchor fails the overlap
            // test.
            if (fullGame) {
                for (int i = 0; i < 3; ++i) {
                    foreach (var player in Players) {
                        // position and playerDirection are read once per player per pass, so later
                        // contacts in the same pass use these values and not ones just changed.
                        var position = Positions[player];
                        var playerDirection = PlayerVelocities[player];
                        var playerMass = PlayerMass;
                        bool collision = false;

                        foreach (var other in Anchors.Where(a => a != player)) {
                            int otherRadius = 0;
                            if (other is Player) otherRadius = PlayerRadius;
                            else if (other is Source) otherRadius = 0;
                            else otherRadius = CustomerRadius;
                            var otherPosition = Positions[other];
                            var diff = position - otherPosition;
                            var length = diff.Length();
                            if (length < PlayerRadius + otherRadius && other is Player && (other as Player).Team != player.Team) {
                                collision = true;
                                // Either player may lose its item on contact.
                                CheckForCoinLoss(gameTime, player);
                                CheckForCoinLoss(gameTime, other as Player);
                                float overlap = PlayerRadius + otherRadius - length;
                                var otherMass = other is Player ? PlayerMass : BaseMass;
                                var otherDirection = other is Player ? PlayerVelocities[other] : new Vector2();
                                // Contact point on the line between the centers, weighted by the
                                // radii; with equal radii it is the midpoint, where the fireworks
                                // effect starts.
                                Vector2 impactPoint = (position * otherRadius + otherPosition * PlayerRadius) / (PlayerRadius + otherRadius);
                                var impactDirection = otherPosition - position;
                                impactDirection.Normalize();
                                var impactDirectionPerp = new Vector2(-impactDirection.Y, impactDirection.X);
                                // Splits both velocities into a part along the line of centers (t)
                                // and a part across it (n). The along parts go through the
                                // one-dimensional elastic collision formula and the across parts
                                // are kept. With equal masses v1t = u2t and v2t = u1t, so the
                                // players swap speed along the line of contact.
                                float u1t = Vector2.Dot(impactDirection, playerDirection);
                                float u1n = Vector2.Dot(impactDirectionPerp, playerDirection);
                                float u2t = Vector2.Dot(impactDirection, otherDirection);
                                float u2n = Vector2.Dot(impactDirectionPerp, otherDirection);
                                float v1t = (u1t * (playerMass - otherMass) + 2 * otherMass * u2t) / (playerMass + otherMass);
                                float v2t = (u2t * (otherMass - playerMass) + 2 * playerMass * u1t) / (playerMass + otherMass);
                                Vector2 v1tv = v1t * impactDirection;
                                Vector2 v1nv = u1n * impactDirectionPerp;
                                Vector2 v2tv = v2t * impactDirection;
                                Vector2 v2nv = u2n * impactDirectionPerp;
                                Vector2 v1 = v1tv + v1nv;
                                Vector2 v2 = v2tv + v2nv;
                                var ef = EffectManager.Add<Effects.FireworksEffect>(TimeSpan.FromSeconds(1));
                                ef.SourcePosition = impactPoint;
                                // Each side is pushed back by half the overlap along the line of
                                // centers, then moved one frame at its new velocity. Example:
                                // centers 50 px apart with radii of 32 give an overlap of 14, so
                                // each moves 7 px away.
                                if (!WaitSpots.Contains(other)) {
                                    var v1n2 = otherPosition - position;
                                    v1n2.Normalize();
                                    PlayerVelocities[player] = v1;
                                    Positions[player] = Positions[player] + (-overlap / 2 * v1n2 + v1 * (float)gameTime.ElapsedGameTime.TotalSeconds);
                                    PlayerVelocities[other] = v2;
                                    Positions[other] = Positions[other] + (v1n2 * (overlap / 2) + v2 * (float)gameTime.ElapsedGameTime.TotalSeconds);
                                }
                            }
                        }

                        // Walls lie at bounds.Left, bounds.Top + SourceY, bounds.Right and
                        // bounds.Top + CustomerY, and d is the inward normal of each. A negative
                        // dist means the player is past that wall.
                        for (int axis = 0; axis < 4; ++axis) {
                            Vector2 d;
                            float dist;
                            if (axis == 0) {
                                d = new Vector2(1, 0);
                                dist = position.X - bounds.Left;
                            }
                            else if (axis == 1) {
                                d = new Vector2(0, 1);
                                dist = position.Y - bounds.Top-SourceY;
                            }
                            else if (axis == 2) {
                                d = new Vector2(-1, 0);
                                dist = bounds.Right - position.X;
                            }
                            else {
                                d = new Vector2(0, -1);
                                dist = bounds.Top+CustomerY - position.Y;
                            }
                            // Pushes the player back by the depth and sets the velocity to half
                            // the old one plus one unit inward. Example: x at bounds.Left - 5
                            // gives dist -5, so the player moves 5 px right plus one frame of the
                            // new velocity.
                            if (dist < 0) {
                                var v1 = 0.5f * playerDirection + d;
                                PlayerVelocities[player] = v1;
                                Positions[player] = Positions[player] + (-dist * d + v1 * (float)gameTime.ElapsedGameTime.TotalSeconds);
                            }
                        }

                        // The coin-loss timer builds only across consecutive passes that have
                        // contact.
                        if (!collision) {
                            PlayerCollisionDuration[player] = 0;
                        }
                    }
                }

            }

            // Final clamp, because collision and wall pushes can move players outside bounds.
            foreach (var player in Players) {
                var position = Positions[player];
                position.X = Math.Max(Math.Min(position.X, bounds.Right), bounds.Left);
                position.Y = Math.Max(Math.Min(position.Y, bounds.Bottom), bounds.Top);
                Positions[player] = position;
            }

            // Stored only when Update runs to the end; the early returns keep the older snapshot.
            previousState = keyboardState;
        }
        /// <summary>
        /// Drops the carried item once contact time passes SecondsToLoseCoin and sends it flying
        /// back to its source over half a second. Does nothing for an empty-handed player.
        /// </summary>
        void CheckForCoinLoss(GameTime gameTime, Player player) {
            if (HasCoin[player] != -1) {
                PlayerCollisionDuration[player] += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (PlayerCollisionDuration[player] > SecondsToLoseCoin) {
                    PlayerCollisionDuration[player] = 0;
                    // The texture and source are captured before HasCoin is cleared, because the
                    // index is -1 afterwards and the drawing closure runs later.
                    var coinTexture = coinTextures[HasCoin[player]];
                    var coinSource = player.Source;
                    HasCoin[player]=-1;
                    var effect = EffectManager.Add<Effects.SourceTargetEffect>(TimeSpan.FromSeconds(0.5));
                    // These getters read Positions on each call, so the flying item follows both
                    // ends as they move.
                    effect.SourcePositionGetter = () => { return Positions[player]; };
                    effect.TargetPositionGetter = () => { return Positions[coinSource]; };
                    effect.DrawCall = (spriteBatch, pos) =>
                        spriteBatch.Draw(
                            coinTexture,
                            pos,
                            null,
                            Color.White,
                            0f,
                            new Vector2(coinTexture.Width / 2, coinTexture.Height / 2),
                            1f,
                            SpriteEffects.None,
                            0f
                    );
                }
            }
        }

        /// <summary>
        /// Stretches the 1x1 white texture to length by width and rotates it about point1 with a
        /// zero origin, so the thickness extends to one side of the line rather than centered on
        /// it.
        /// </summary>
        void DrawLine(SpriteBatch batch, float width, Color color, Vector2 point1, Vector2 point2) {
            var angle = (float)Math.Atan2(point2.Y - point1.Y, point2.X - point1.X);
            var length = Vector2.Distance(point1, point2);
            batch.Draw(blankTexture, point1, null, color, angle, Vector2.Zero, new Vector2(length, width), SpriteEffects.None, 0);
        }

        /// <summary>
        /// Clock time after which Update creates the next customer.
        /// </summary>
        float nextCustomerSpawnTime;
        /// <summary>
        /// In a full game Draw sets this to false before the countdown and true from then on;
        /// outside a full game Draw leaves it unchanged.
        /// </summary>
        public bool DrawBackgroundHint = false;
        /// <summary>
        /// Draws the intro or countdown, then wait spots, players with their focus lines, items and
        /// hats, the HUD, customers, progress rings, and the names last.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch) {
            if (fullGame) {
                // Splits the intro into 16 equal slots of introDuration / 16 seconds (about 0.59).
                // state is 0 when the intro starts and 16 when play starts. Even slots 0 to 6 show
                // the intro text, so it blinks with the odd slots between, and slots 8 to 15 count
                // down from 4 to 1 in pairs.
                int state = (int)Math.Floor(16 * (animationTime + Simulation.introDuration) / Simulation.introDuration);
                switch (state) {
                    case 0:
                    case 2:
                    case 4:
                    case 6:
                            spriteBatch.DrawString(bigFont, "Bereitet Euch vor",
                            new Vector2(Game.Width, Game.Height) / 2, Color.White,
                            0f, bigFont.MeasureString("Bereitet Euch vor") / 2, 1f, SpriteEffects.None, .5f);
                        break;
                    case 8:
                    case 9:
                        spriteBatch.DrawString(bigFont, "4",
                        new Vector2(Game.Width, Game.Height) / 2 + Vector2.One, Color.Black,
                        0f, bigFont.MeasureString("4") / 2, 1f, SpriteEffects.None, .5f);
                        spriteBatch.DrawString(bigFont, "4",
                            new Vector2(Game.Width, Game.Height) / 2, Color.White,
                            0f, bigFont.MeasureString("4") / 2, 1f, SpriteEffects.None, .5f);
                        break;
                    case 10:
                    case 11:
                        spriteBatch.DrawString(bigFont, "3",
                        new Vector2(Game.Width, Game.Height) / 2 + Vector2.One, Color.Black,
                        0f, bigFont.MeasureString("3") / 2, 1f, SpriteEffects.None, .5f);
                        spriteBatch.DrawString(bigFont, "3",
                            new Vector2(Game.Width, Game.Height) / 2, Color.White,
                            0f, bigFont.MeasureString("3") / 2, 1f, SpriteEffects.None, .5f);
                        break;
                    case 12:
                    case 13:
                        spriteBatch.DrawString(bigFont, "2",
                        new Vector2(Game.Width, Game.Height) / 2 + Vector2.One, Color.Black,
                        0f, bigFont.MeasureString("2") / 2, 1f, SpriteEffects.None, .5f);
                        spriteBatch.DrawString(bigFont, "2",
                            new Vector2(Game.Width, Game.Height) / 2, Color.White,
                            0f, bigFont.MeasureString("2") / 2, 1f, SpriteEffects.None, .5f);
                        break;
                    case 14:
                    case 15:
                        spriteBatch.DrawString(bigFont, "1",
                        new Vector2(Game.Width, Game.Height) / 2 + Vector2.One, Color.Black,
                        0f, bigFont.MeasureString("1") / 2, 1f, SpriteEffects.None, .5f);
                        spriteBatch.DrawString(bigFont, "1",
                            new Vector2(Game.Width, Game.Height) / 2, Color.White,
                            0f, bigFont.MeasureString("1") / 2, 1f, SpriteEffects.None, .5f);
                        break;
                }
                // Before the countdown, nothing else is drawn.
                if (state < 8) {
                    DrawBackgroundHint = false;
                    return;
                }
                DrawBackgroundHint = true;
            }

            if (fullGame) {
                foreach (var ws in WaitSpots) {
                    Vector2 position = Positions[ws];
                    spriteBatch.Draw(
                        waitTexture,
                        position,
                        null,
                        Color.White,
                        0f,
                        new Vector2(waitTexture.Width / 2, waitTexture.Height / 2),
                        1f,
                        SpriteEffects.None,
                        0f
                    );
                }

                
            }


            foreach (var player in Players) {
                var a = Positions[player];
                var b = Positions[PlayerFocus[player]];
                var diff = b - a;
                // The sprite rotation is the focus direction plus a quarter turn. Within 2 px of
                // the focus a fixed angle is used instead: 0 for a source, π otherwise.
                var angle = (float) Math.Atan2(b.Y - a.Y, b.X - a.X) + (float)Math.PI / 2;
                if (diff.Length() < 2) {
                    angle = PlayerFocus[player] is Source ? 0 : (float)Math.PI;
                }
                diff.Normalize();
                // Faint line from the player to its focus.
                DrawLine(spriteBatch, 1f, new Color(.25f, .25f, .25f, .25f), a, b);
                spriteBatch.Draw(
                    playerTexture,
                    a,
                    null,
                    Color.White,
                    angle,
                    PlayerPivot,
                    1f,
                    SpriteEffects.None,
                    0f
                );
                if (HasCoin[player] != -1) {
                    var coinTexture = coinTextures[HasCoin[player]];
                    // Since angle is the focus direction θ plus π/2, (sin angle, -cos angle)
                    // equals (cos θ, sin θ), so the item is drawn 30 px ahead toward the focus at
                    // half size.
                    var coinOffset = new Vector2((float) Math.Sin(angle), (float) -Math.Cos(angle)) * 30;
                    spriteBatch.Draw(
                        coinTexture,
                        a + coinOffset,
                        null,
                        Color.White,
                        0f,
                        new Vector2(coinTexture.Width/2f, coinTexture.Height/2f),
                        .5f,
                        SpriteEffects.None,
                        0f
                    );
                }

                // Hat over the player, tinted with the team color.
                spriteBatch.Draw(
                    hatTexture,
                    a,
                    null,
                    TeamColors[player.Team],
                    0f,
                    new Vector2(hatTexture.Width / 2, hatTexture.Height / 2),
                    1f,
                    SpriteEffects.None,
                    0f
                );
            }
            
            if (fullGame) {
                for (int i = 0; i < SourceBaseCount; ++i) {
                    // The origin is half the width and the full height, so each price label sits
                    // centered just above its point. The x uses SourceX without bounds.Left, and
                    // the y adds half of bounds.Top.
                    Vector2 labelPosition = new Vector2(SourceX[i] + 3, SourceY + bounds.Top / 2f);
                    string text = Prices[i] + "$";
                    Vector2 origin = bigFont.MeasureString(text);
                    origin.X = origin.X/2;
                    spriteBatch.DrawString(bigFont, text, labelPosition + Vector2.One, Color.Black,
                        0f, origin, 1f, SpriteEffects.None, .5f);
                    spriteBatch.DrawString(bigFont, text, labelPosition, Color.White,
                        0f, origin, 1f, SpriteEffects.None, .5f);
                }

                // Each HUD text is drawn twice, black one pixel down-right and then in color,
                // which gives a drop shadow. Team 2's text is right-aligned by subtracting its
                // measured width.
                var team1position = new Vector2(10, 5);
                string t1text = "Team 1 Einnahmen: " + TeamScore[1] + "$";
                spriteBatch.DrawString(font, t1text, team1position + Vector2.One, Color.Black,
                    0f, Vector2.Zero, 1f, SpriteEffects.None, .5f);
                spriteBatch.DrawString(font, t1text, team1position, TeamColors[1],
                        0f, Vector2.Zero, 1f, SpriteEffects.None, .5f);
            
                var team2position = new Vector2(Game.Width - 10, 5);
                string t2text = "Team 2 Einnahmen: " + TeamScore[2] + "$";
                Vector2 t2origin = font.MeasureString(t2text);
                t2origin.Y = 0;
                spriteBatch.DrawString(font, t2text, team2position + Vector2.One - t2origin, Color.Black,
                    0f, Vector2.Zero, 1f, SpriteEffects.None, .5f);
                    spriteBatch.DrawString(font, t2text, team2position - t2origin, TeamColors[2],
                    0f, Vector2.Zero, 1f, SpriteEffects.None, .5f);

                // Hidden during the intro and once a winner is set. It is centered by the width of
                // a fixed sample string rather than the text itself, so its position does not
                // change with the digits.
                if (winningTeam == 0 && animationTime >= 0) {
                    var timerPosition = new Vector2(Game.Width / 2f, 5);
                    var text = TimeSpan.FromSeconds(MaxGameDuration - animationTime).ToString("g");
                    var origin = font.MeasureString("0:00:00.000");
                    origin.X = origin.X / 2;
                    origin.Y = 0;
                    spriteBatch.DrawString(font, text, timerPosition + Vector2.One - origin, Color.Black,
                        0f, Vector2.Zero, 1f, SpriteEffects.None, .5f);
                        spriteBatch.DrawString(font, text, timerPosition - origin, TeamColors[0],
                        0f, Vector2.Zero, 1f, SpriteEffects.None, .5f);
                }

                foreach (var customer in Customers) {
                    var position = Positions[customer];


                    var rectangle = new Rectangle((int)(position.X - CustomerRadius), (int)(position.Y - CustomerRadius), CustomerRadius * 2, CustomerRadius * 2);
                    spriteBatch.Draw(customerTexture, rectangle, Color.White);
                    spriteBatch.Draw(thinkTexture, position + new Vector2(0, 30), null, Color.White, 0f, new Vector2(thinkTexture.Width / 2f, thinkTexture.Height / 2f), 1f, SpriteEffects.None, 0f);
                    spriteBatch.Draw(coinTextures[customer.CoinType], position + new Vector2(0, 55), null, Color.White, 0f, new Vector2(coinTextures[customer.CoinType].Width / 2f, coinTextures[customer.CoinType].Height / 2f), 1f, SpriteEffects.None, 0f);

                    // The ring fills clockwise from the top as patience runs out, going from 0 at
                    // birth to 1 at expiry.
                    DrawArc(spriteBatch, position, TeamColors[0], (animationTime - customer.BirthTime) / customer.ToleranceDuration, CustomerRadius, 4);
                }
                foreach (var player in Players) {
                    var playerPosition = Positions[player];
                    if (PlayerBaseDuration[player] > 0) {
                        // The progress ring is for fetching at a counter of other food and for
                        // delivery otherwise, matching the two timers in Update.
                        var fetching = Sources.Any(s => (Positions[s] - playerPosition).Length() - PlayerRadius <= BaseRange && s.CoinType != HasCoin[player]);
                        DrawArc(spriteBatch, playerPosition, Color.White, PlayerBaseDuration[player] / (fetching ? SecondsToFetchCoin : SecondsToDropCoin), PlayerRadius + 8, 4);
                    }
                    if (PlayerCollisionDuration[player] > 0) {
                        // Contact progress toward losing the carried item, in the accent color.
                        DrawArc(spriteBatch, playerPosition, TeamColors[0], PlayerCollisionDuration[player] / SecondsToLoseCoin, PlayerRadius + 8, 4);
                    }
                }

            }
            // Name labels are drawn in every mode; the origin keeps the full text height, so each
            // label's bottom center rests at its position.
            foreach (var player in Players) {
                var playerPosition = Positions[player];

                var playerNamePosition = new Vector2(playerPosition.X, playerPosition.Y + playerTexture.Height / 2 + 20);
                var playerNameOrigin = font.MeasureString(player.Name);
                playerNameOrigin.X = playerNameOrigin.X / 2;
                spriteBatch.DrawString(font, player.Name, playerNamePosition + Vector2.One, Color.Black,
                        0f, playerNameOrigin , 1f, SpriteEffects.None, .5f);
                spriteBatch.DrawString(font, player.Name, playerNamePosition, Color.White,
                    0f, playerNameOrigin, 1f, SpriteEffects.None, .5f);
            }

        }

        /// <summary>
        /// Approximates a ring with 36 straight segments of 10 degrees, starting at the top and
        /// running clockwise on screen. It stops after the segment that reaches percent of a full
        /// turn, so at least one segment is always drawn and a percent of 1 or more draws the whole
        /// ring. Example: percent 0.5 stops after about 18 segments.
        /// </summary>
        void DrawArc(SpriteBatch batch, Vector2 pos, Color color, float percent, float radius, float thickness) {
            var end = MathHelper.TwoPi * percent;
            var angle = 0f;
            for (int i = 0; i < 36; ++i) {
                var start = pos + new Vector2((float)Math.Sin(angle), -(float)Math.Cos(angle)) * radius;
                angle += MathHelper.TwoPi / 36;
                var end2 = pos + new Vector2((float)Math.Sin(angle), -(float)Math.Cos(angle)) * radius;
                DrawLine(batch, thickness, color, start, end2);
                if (angle >= end) break;
            }
        }
    }
}
