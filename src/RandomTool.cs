namespace GOLib.Tool
{
    /// <summary>
    /// The game's random numbers, from a fixed seed so that runs repeat exactly.
    /// </summary>
    public static class RandomTool
    {
        private static System.Random random = new System.Random(1);

        // Both min and max can be returned.
        public static int IntRange(int min, int max)
        {
            return random.Next(min, max + 1);
        }
    }
}

namespace GOLib.Common
{
}

namespace SLGSanGuo.DataClass
{
}
