using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using a3r;



namespace RalsaVel
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        Model ball;
        float aspectRatio;

        /// <summary>
        /// Radians per millisecond of elapsed time. This is 0.1 degrees per ms, so at 60 updates a
        /// second (about 16.7 ms each) a held key turns the view about 1.7 degrees per update.
        /// </summary>
        float angular_speed = MathHelper.ToRadians(0.1f);
        /// <summary>
        /// World units per update. Moves are not scaled by elapsed time, so their speed follows the
        /// update rate.
        /// </summary>
        float forward_speed = 3;
        Vector3 cameraPosition = new Vector3(100.0f, 0.0f, 0.0f);
        Vector3 cameraTarget = Vector3.Zero;
        Vector3 cameraUpVector = Vector3.Up;

        float a;
        int n;
        particle[] particles;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            graphics.PreferredBackBufferWidth = 640;     // set the width of the window
            graphics.PreferredBackBufferHeight = 480;    // set the height of the window
            graphics.IsFullScreen = false;               // no full-screen mode 

            // The file must hold at least one particle. With none, particles[0] throws before the
            // average below divides by zero.
            particles = A3RHelper.LoadA3R("00000.a3r");
            // LoadA3R never sets a, so this is the particle default of 1 and every sphere is drawn
            // at the model's own size.
            a = (float)particles[0].a;
            n = particles.Length;
            // The target is the mean particle position, e.g. particles at (0,0,0) and (2,4,6) give
            // (1,2,3).
            for (int i = 0; i < n; i++) cameraTarget += particles[i].r;
            cameraTarget /= n;
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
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
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            ball = Content.Load<Model>("Models\\ball");

            // Taken once from the 640x480 back buffer, about 1.33.
            aspectRatio = graphics.GraphicsDevice.Viewport.AspectRatio;
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Allows the game to exit after pressing ESC
            KeyboardState keys = Keyboard.GetState();
            if (keys.IsKeyDown(Keys.Escape))
                this.Exit();

            KeyboardState keyboard = Keyboard.GetState();

            // The camera is kept as an offset from the fixed target. Every key edits this offset
            // and the position is rebuilt from it at the end, so the view always stays aimed at
            // the particles' centre.
            Vector3 cameraDirection = cameraTarget - cameraPosition;   // direction of view
            Vector3 forward = cameraDirection;
            forward.Normalize();                                       // direction
            Vector3 up = cameraUpVector;
            // Forward and right come from the state at the start of the update, so keys held
            // together all rotate about these same axes.
            Vector3 right = Vector3.Cross(forward, up);                // direction

            // Rotate to the right
            // <Right arrow> button and NumPad6
            if (keyboard.IsKeyDown(Keys.Right) || keyboard.IsKeyDown(Keys.NumPad6))
            {
                // Turning rotates only the offset about the up vector, which circles the camera
                // around the target while up stays as it is.
                cameraDirection = Vector3.Transform(cameraDirection, Matrix.CreateFromAxisAngle(up, (float)(-gameTime.ElapsedGameTime.TotalMilliseconds) * angular_speed));
            }

            // Rotate to the left
            // <Left arrow> button and NumPad4
            if (keyboard.IsKeyDown(Keys.Left) || keyboard.IsKeyDown(Keys.NumPad4))
            {
                cameraDirection = Vector3.Transform(cameraDirection, Matrix.CreateFromAxisAngle(up, (float)(gameTime.ElapsedGameTime.TotalMilliseconds) * angular_speed));
            }

            // Rotate up
            if (keyboard.IsKeyDown(Keys.NumPad8))
            {
                // Pitching rotates the up vector along with the offset so the two keep the same
                // relation.
                cameraDirection = Vector3.Transform(cameraDirection, Matrix.CreateFromAxisAngle(right, (float)(gameTime.ElapsedGameTime.TotalMilliseconds) * angular_speed));
                up = Vector3.Transform(up, Matrix.CreateFromAxisAngle(right, (float)(gameTime.ElapsedGameTime.TotalMilliseconds) * angular_speed));
            }

            // Rotate down
            if (keyboard.IsKeyDown(Keys.NumPad5))
            {
                cameraDirection = Vector3.Transform(cameraDirection, Matrix.CreateFromAxisAngle(right, (float)(-gameTime.ElapsedGameTime.TotalMilliseconds) * angular_speed));
                up = Vector3.Transform(up, Matrix.CreateFromAxisAngle(right, (float)(-gameTime.ElapsedGameTime.TotalMilliseconds) * angular_speed));
            }

            //Roll right
            if (keyboard.IsKeyDown(Keys.NumPad7))
            {
                // Roll changes only the up vector, so the camera stays put and the picture spins
                // about the line of sight.
                up = Vector3.Transform(up, Matrix.CreateFromAxisAngle(forward, (float)(gameTime.ElapsedGameTime.TotalMilliseconds) * angular_speed));
            }

            //Roll left
            if (keyboard.IsKeyDown(Keys.NumPad9))
            {
                up = Vector3.Transform(up, Matrix.CreateFromAxisAngle(forward, (float)(-gameTime.ElapsedGameTime.TotalMilliseconds) * angular_speed));
            }

            // Move forward
            if (keyboard.IsKeyDown(Keys.Up))
            {
                // Shortening the offset moves the camera toward the target by forward_speed along
                // the line of sight.
                cameraDirection -= forward * forward_speed;
            }

            // Move backward
            if (keyboard.IsKeyDown(Keys.Down))
            {
                cameraDirection += forward * forward_speed;
            }


            // New properties of the camera
            cameraPosition = cameraTarget - cameraDirection;
            cameraUpVector = up;

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            for (int i = 0; i < n; i++)
            {
                // The view and projection matrices do not depend on the particle, so every
                // particle gets the same ones. The projection clips anything nearer than 1 or
                // farther than 10000 units from the camera.
                DrawModel(ball, particles[i].r, a,
                    Matrix.CreateLookAt(cameraPosition, cameraTarget, cameraUpVector),
                    Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspectRatio, 1.0f, 10000.0f));
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Draws one copy of the model at position with the given uniform scale.
        /// </summary>
        private void DrawModel(Model model, Vector3 position, float scale,
            Matrix viewMatrix, Matrix projectionMatrix)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                // The foreach cast requires every mesh effect to be a BasicEffect and throws for
                // any other effect type.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.Projection = projectionMatrix;
                    effect.View = viewMatrix;
                    // Scale comes before translation so the position itself is not scaled.
                    effect.World = Matrix.CreateScale(scale) * Matrix.CreateTranslation(position);
                }
                mesh.Draw();
            }
        }
    }
}
