namespace Pushy3D
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Disposing the game when Run returns releases its graphics and content resources.
            using (Pushy3D game = new Pushy3D())
            {
                game.Run();
            }
        }
    }
}
