/*
 * Loads a texture from Unity's Resources folder into an Image that records its pixel width and
 * height, returning null on failure.
 */
using UnityEngine;
namespace MelveLor
{
    public class Image
    {
        public Texture2D texture;
        public int w;
        public int h;
        public float rotateAngle;
        public Image()
        {

        }

        static public Image CreateImagePNG(string filename)
        {
            return __createImage_PNG(filename);
        }


        #region Create Image
        private static Image __createImage_PNG(string filename)
        {
            Image image = new Image();
            image.texture = Resources.Load<Texture2D>(filename);
            // Resources.Load returns null for a missing asset, so the failure is logged and
            // callers must check for null before reading w or h.
            if (image.texture == null)
            {
                Out.Log("Create Image PNG " + filename + " fail");
                return null;
            }
            image.w = image.texture.width;
            image.h = image.texture.height;
            return image;
        }
        #endregion
    }
}
