/*
 * Abstract font contract: alignment constants plus width, height and line-wrapping measurements
 * that concrete fonts implement.
 */
namespace MelveLor
{
    public abstract class FontX
    {
		public const sbyte LEFT = 0;
		public const sbyte RIGHT = 1;
		public const sbyte CENTER = 2;
   
        public abstract int getWidth(string st);
        public abstract string[] splitFontBStrInLine(string src, int lineWidth);
        public abstract int getHeight();
    }
}
