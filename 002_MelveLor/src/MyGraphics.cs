/*
 * Draws filled rectangles, text and images through Unity's immediate-mode GUI, applying a running
 * translation offset and an optional clip rectangle. Callers set state first (setColor for fills,
 * translate for the offset, setClip for clipping), and each draw call reads it. fillRect,
 * drawString and drawScaleHigherImg clip by wrapping the draw in a GUI group placed at the clip
 * rectangle. drawImage instead intersects the image with the clip rectangle and draws only the
 * overlapping part, with matching texture coordinates. Solid-colour fills reuse 1x1 textures kept
 * in a static table shared by all instances.
 */
using System;
using UnityEngine;
using System.Collections;

namespace MelveLor
{
    public class MyGraphics
    {
        /// <summary>
        /// Fill colour channels in the 0..1 range, written by setColor; fillRect builds its texture
        /// and cache key from them.
        /// </summary>
        private float r, g, b;
        /// <summary>
        /// Clip rectangle as given to setClip, truncated to int; draw calls add clipTX/clipTY to
        /// place it on screen.
        /// </summary>
        public int clipX, clipY, clipW, clipH;
        /// <summary>
        /// Set by setClip; fillRect, drawString, drawImage and drawScaleHigherImg read it to
        /// confine their output to the clip rectangle.
        /// </summary>
        private bool isClip;
        /// <summary>
        /// Running translation added to draw positions; translate adds to it rather than replacing
        /// it.
        /// </summary>
        private float translateX, translateY;
        public Vector2 size = new Vector2(128, 128);
        private Vector2 pos = new Vector2(0, 0);
        public Vector2 relativePosition = new Vector2(0, 0);
        /// <summary>
        /// Anchor bit flags for drawImage, combined with |. LEFT and TOP add no offset, so they
        /// behave the same as leaving the flag out.
        /// </summary>
        public static int HCENTER = 1;
        public static int VCENTER = 2;
        public static int LEFT = 4;
        public static int RIGHT = 8;
        public static int TOP = 16;
        public static int BOTTOM = 32;
        /// <summary>
        /// Starts true. translate clears it only when the running offset returns to exactly (0,0),
        /// and then draw calls skip adding the offset.
        /// </summary>
        private bool isTranslate = true;
        /// <summary>
        /// Sum of width*height of the textures added through cache since the last clear. This
        /// counter belongs to each instance, while cachedTextures is static.
        /// </summary>
        private float areaTexture;

        /// <summary>
        /// Translation in effect when setClip was last called, so the clip rectangle stays where it
        /// was set even if translate changes afterwards.
        /// </summary>
        private float clipTX, clipTY;

        private int currentBGColor;

        private Vector2 pivot;

        private Rect rect;

        public static Hashtable cachedTextures = new Hashtable();

        private Matrix4x4 matrixBackup = new Matrix4x4();

        /// <summary>
        /// Transform codes; drawImageScale compares its argument against TRANS_NONE.
        /// </summary>
        public const int TRANS_MIRROR = 2;

        public const int TRANS_MIRROR_ROT180 = 1;

        public const int TRANS_MIRROR_ROT270 = 4;

        public const int TRANS_MIRROR_ROT90 = 7;

        public const int TRANS_NONE = 0;

        public const int TRANS_ROT180 = 3;

        public const int TRANS_ROT270 = 6;

        public const int TRANS_ROT90 = 5;

        /// <summary>
        /// Adds a texture to the shared table, first clearing the whole table once more than 100
        /// pixels of area have been counted. Hashtable.Add throws on an existing key, so callers
        /// must look the key up first, as fillRect does.
        /// </summary>
        private void cache(String key, Texture value)
        {
            // With the 1x1 fill textures each entry counts 1, so the 102nd new colour finds 101
            // counted, clears the table and restarts the count.
            if (areaTexture > 100)
            {
                cachedTextures.Clear();
                areaTexture = 0;
            }
            areaTexture += value.width * value.height;
            cachedTextures.Add(key, value);
        }

        /// <summary>
        /// Adds to the running offset, so translate(10,0) followed by translate(-10,0) brings it
        /// back to zero.
        /// </summary>
        public void translate(float tx, float ty)
        {
            this.translateX += tx;
            this.translateY += ty;

            isTranslate = true;
            // Exact float comparison: an offset that only approximately returns to zero keeps
            // isTranslate true.
            if (translateX == 0 && translateY == 0)
            {
                isTranslate = false;
            }
        }

        public float getTranslateX()
        {
            return this.translateX;
        }

        public float getTranslateY()
        {
            return this.translateY;
        }

        /// <summary>
        /// Stores the clip rectangle truncated to int and snapshots the current translation.
        /// Clipped draws use this snapshot, not the translation in effect at draw time.
        /// </summary>
        public void setClip(float x, float y, float w, float h)
        {
            this.clipTX = translateX;
            this.clipTY = translateY;

            this.clipX = (int)x;
            this.clipY = (int)y;
            this.clipW = (int)w;
            this.clipH = (int)h;

            isClip = true;
        }

        /// <summary>
        /// Outlines the rectangle with four 1.5-pixel strips drawn through fillRect in the current
        /// colour. The right and bottom strips start at x+w and y+h, so the outline reaches 1.5
        /// pixels past the given width and height.
        /// </summary>
        public void drawRect(float x, float y, float w, float h)
        {
            fillRect(x, y, w, 1.5f); //top
            fillRect(x, y, 1.5f, h);//left
            fillRect(x + w, y, 1.5f, h);//right
            fillRect(x, y + h, w, 1.5f);//bottom

        }

        public void fillRect(float x, float y, float w, float h)
        {
            // Negative sizes draw nothing; zero sizes still go on to DrawTexture.
            if (w < 0 || h < 0) return;


            if (isTranslate)
            {
                x += translateX;
                y += translateY;
            }
            int width = 1;
            int height = 1;


            Texture2D texture;
            // The key joins the texture size and the colour floats, so each distinct colour gets
            // its own 1x1 texture entry.
            String key = "fr" + width + height + r + g + b;
            texture = (Texture2D)MyGraphics.cachedTextures[key];

            // On a miss, a single pixel of the current colour is written and uploaded with Apply
            // before caching; DrawTexture later stretches it to w by h.
            if (texture == null)
            {
                texture = new Texture2D(width, height);
                Color c4 = new Color(r, g, b);
                texture.SetPixel(0, 0, c4);
                texture.Apply();
                cache(key, texture);
            }

            float _x = 0;
            float _y = 0;
            float _w = 0;
            float _h = 0;
            if (isClip)
            {
                _x = (int)clipX;
                _y = (int)clipY;
                _w = (int)clipW;
                _h = (int)clipH;

                // Shifts the clip rectangle by the translation captured in setClip.
                if (clipTX != 0 || clipTY != 0)
                {
                    _x += clipTX;
                    _y += clipTY;
                }
            }

            if (isClip)
            {
                // Inside a GUI group, coordinates are relative to the group's top-left and
                // anything outside it is cut off, hence x - _x below. Example: with a clip at
                // (10,20,100,50), a fill at (15,25) draws at (5,5) within the group. Without
                // clipping, _x and _y stay 0.
                GUI.BeginGroup(new Rect(_x, _y, _w, _h));
            }
            GUI.DrawTexture(new Rect(x - _x, y - _y, w, h), texture);
            if (isClip)
            {
                // Each BeginGroup must be balanced by an EndGroup within the same call.
                GUI.EndGroup();
            }
        }

        /// <summary>
        /// Splits a 0xRRGGBB integer into channels and ignores bits above 24. Dividing by 256 maps
        /// 0xFF to 255/256, about 0.996. Example: 0x336699 gives r=51/256, g=102/256 and b=153/256.
        /// </summary>
        public void setColor(int rgb)
        {
            int b = rgb & 0xff;
            int g = (rgb >> 8) & 0xff;
            int r = (rgb >> 16) & 0xff;
            this.b = (float)b / 256;
            this.g = (float)g / 256;
            this.r = (float)r / 256;
        }

        /// <summary>
        /// Draws s as a GUI.Label in the given style, w pixels wide and a fixed 300 pixels tall,
        /// with the same translation and clip-group handling as fillRect.
        /// </summary>
        public void drawString(String s, float x, float y, GUIStyle style, int w)
        {
            if (isTranslate)
            {
                x += translateX;
                y += translateY;
            }

            float _x = 0;
            float _y = 0;
            float _w = 0;
            float _h = 0;
            if (isClip)
            {
                _x = (int)clipX;
                _y = (int)clipY;
                _w = (int)clipW;
                _h = (int)clipH;
                if (clipTX != 0 || clipTY != 0)
                {
                    _x += clipTX;
                    _y += clipTY;
                }
            }

            if (isClip)
            {
                GUI.BeginGroup(new Rect(_x, _y, _w, _h));
            }
            GUI.Label(new Rect(x - _x, y - _y, w, 300), s, style);
            if (isClip)
            {
                GUI.EndGroup();
            }
        }


        /// <summary>
        /// Draws the image at (x,y), positioned by the anchor flags. A null image or texture draws
        /// nothing.
        /// </summary>
        public void drawImage(Image image, float x, float y, int anchor)
        {
            if (image == null || image.texture == null)
            {
                return;
            }
            if (isTranslate)
            {
                x += translateX;
                y += translateY;
            }



            float _w = image.w;
            float _h = image.h;
            float _cx = 0;
            float _cy = 0;
            float _x = 0;
            float _y = 0;
            // Anchor offsets move the top-left corner. A 40x20 image drawn at (100,100) with
            // HCENTER|VCENTER starts at (80,90); with RIGHT|BOTTOM it starts at (60,80). Combining
            // HCENTER and RIGHT applies both shifts.
            if ((anchor & HCENTER) == HCENTER)
            {
                _x -= _w / 2;
            }
            if ((anchor & VCENTER) == VCENTER)
            {
                _y -= _h / 2;
            }
            if ((anchor & RIGHT) == RIGHT)
            {
                _x -= _w;
            }
            if ((anchor & BOTTOM) == BOTTOM)
            {
                _y -= _h;
            }
            x += _x;
            y += _y;

            float clip_x_abs = 0;
            float clip_y_abs = 0;
            float clip_w_abs = 0;
            float clip_h_abs = 0;


            if (isClip)
            {
                clip_x_abs = clipX;
                clip_y_abs = clipY;
                clip_w_abs = clipW;
                clip_h_abs = clipH;
                if (clipTX != 0 || clipTY != 0)
                {
                    clip_x_abs += clipTX;
                    clip_y_abs += clipTY;
                }


                Rect image_rect = new Rect(x, y, (int)image.w, (int)image.h);
                Rect clip_rect = new Rect(clip_x_abs, clip_y_abs, clip_w_abs, clip_h_abs);
                Rect intersection = intersectRect(image_rect, clip_rect);

                // No overlap gives a zero or negative size, so nothing is drawn.
                if (intersection.width <= 0 || intersection.height <= 0)
                {
                    return;
                }
                _w = intersection.width;
                _h = intersection.height;

                // How far the visible part starts inside the image; this shifts both the screen
                // rectangle and the texture coordinates.
                _cx = intersection.x - image_rect.x;
                _cy = intersection.y - image_rect.y;
            }

			// Texture coordinates are fractions of the full texture, with V counted from the
			// bottom, so the top offset is flipped. For a 64x64 texture with its top 10 rows
			// clipped (_cy=10, _h=54), V starts at (64-54-10)/64 = 0 and spans 54/64. Unclipped,
			// the drawn part is the top-left image.w by image.h region of the texture.
			GUI.DrawTextureWithTexCoords (new Rect (x + _cx, y + _cy, _w, _h), image.texture, 
			                              new Rect ((float)(_cx) / (image.texture.width), (float)(image.texture.height - _h - _cy) / (image.texture.height), (float)(_w) / (image.texture.width), (float)(_h) / (image.texture.height)));
        }

        /// <summary>
        /// Stretches the whole texture to w by h at the translated (x,y), clipped through a GUI
        /// group as in fillRect.
        /// </summary>
        public void drawScaleHigherImg(Image image, float x, float y, float w, float h, int tranform)
        {
            if (isTranslate)
            {
                x += translateX;
                y += translateY;
            }

            float _x = 0;
            float _y = 0;
            float _w = 0;
            float _h = 0;
            float xx = 0;
            float yy = 0;

            if (isClip)
            {
                _x = (int)clipX;
                _y = (int)clipY;
                _w = (int)clipW;
                _h = (int)clipH;
                if (clipTX != 0 || clipTY != 0)
                {
                    _x += clipTX;
                    _y += clipTY;
                }

                // Converts the target to group-relative coordinates; xx and yy stay 0 when there
                // is no clip.
                xx = -_x;
                yy = -_y;

                GUI.BeginGroup(new Rect(_x, _y, _w, _h));
            }
            GUI.DrawTextureWithTexCoords(new Rect(x + xx, y + yy, w, h), image.texture, new Rect(0, 0, 1, 1));
            if (isClip)
            {
                GUI.EndGroup();
            }
        }

        /// <summary>
        /// Returns the overlap of two rectangles: left and top are the larger of the two starts,
        /// right and bottom the smaller of the two ends. Example: (0,0,50,50) with (30,40,100,100)
        /// gives (30,40,20,10). Disjoint rectangles give a zero or negative width or height.
        /// </summary>
        public Rect intersectRect(Rect r1, Rect r2)
        {
            float x1 = r1.x;
            float y1 = r1.y;
            float x2 = r2.x;
            float y2 = r2.y;

            float tx2 = x1;
            tx2 += r1.width;
            float ty2 = y1;
            ty2 += r1.height;
            float rx2 = x2;
            rx2 += r2.width;
            float ry2 = y2;
            ry2 += r2.height;

            if (x1 < x2)
            {
                x1 = x2;
            }
            if (y1 < y2)
            {
                y1 = y2;
            }
            if (tx2 > rx2)
            {
                tx2 = rx2;
            }
            if (ty2 > ry2)
            {
                ty2 = ry2;
            }
            tx2 -= x1;
            ty2 -= y1;

            // Clamps very negative sizes at -30000; any negative value still means no overlap.
            if (tx2 < -30000)
            {
                tx2 = -30000;
            } //valid but not required.
            if (ty2 < -30000)
            {
                ty2 = -30000;
            } //valid but not required.
            // Width and height are truncated to int, so a fractional overlap such as 0.6 becomes 0
            // and counts as empty.
            return new Rect(x1, y1, (int)tx2, (int)ty2);
        }

        /// <summary>
        /// Draws the whole texture with Graphics.DrawTexture, always adding the translation and
        /// applying no clip; for any transform other than TRANS_NONE, w is passed negated.
        /// </summary>
        public void drawImageScale(Image image, float x, float y, float w, float h, int tranform)
        {
            Graphics.DrawTexture(new Rect(x + translateX, y + translateY, tranform == TRANS_NONE ? w : -w, h), image.texture);
        }
    }
}
