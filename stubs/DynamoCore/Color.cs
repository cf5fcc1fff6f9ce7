// Stand-in for Dynamo's DSCoreNodes (DSCore.Color): a colour made of alpha, red, green and blue.
namespace DSCore
{
    public class Color
    {
        private Color(int alpha, int red, int green, int blue)
        {
            Alpha = alpha; Red = red; Green = green; Blue = blue;
        }

        public int Alpha { get; }
        public int Red { get; }
        public int Green { get; }
        public int Blue { get; }

        public static Color ByARGB(int a, int r, int g, int b)
        {
            return new Color(a, r, g, b);
        }
    }
}
