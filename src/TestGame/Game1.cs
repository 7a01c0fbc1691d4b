using VELVOLIA;

namespace TestGame
{
    public class Game1 : Game
    {
        GraphicsDeviceManager graphics;
        

        VertexPositionColor[] vertices;

        public Game1()
            : base()
        {
            graphics = new GraphicsDeviceManager(this);
            // Must be set here in the constructor, because Run reads the preferred sizes before
            // Initialize.
            graphics.PreferredBackBufferHeight = 800;
            graphics.PreferredBackBufferWidth = 800;
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Positions are already in clip space (-1..1), since the vertex shader passes them
            // through unchanged.
            vertices = new VertexPositionColor[3];

            vertices[0].Position = new Vector3(0f, 0.5f, 0f);
            vertices[1].Position = new Vector3(-0.5f, -0.5f, 0f);
            vertices[2].Position = new Vector3(0.5f, -0.5f, 0f);

            vertices[0].Color = Color.Red;
            vertices[1].Color = Color.Green;
            vertices[2].Color = Color.Blue;
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            Game.GraphicsDevice.Clear(Color.PaleGreen);

            
            // One primitive from a TriangleList means 3 vertices starting at index 0.
            Game.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, vertices, 0, 1);


            base.Draw(gameTime);
        }
    }
}
