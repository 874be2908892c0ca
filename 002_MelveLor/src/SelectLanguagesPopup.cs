/*
 * Shows a small scrollable list of the language codes from MyLanguage.sLang near the top-right of
 * the canvas and lets the user pick one by tapping it. StartSelect stores a callback and opens the
 * shared popup instance; Update and UpdateKey then run each frame to turn pointer drags into a
 * target scroll offset, fling and snap it to a row, and ease the drawn offset toward it. A tap
 * that does not turn into a drag commits the row to indexSelect, while a click outside the list
 * only closes it; both run the callback first. Paint reads the same scroll state to draw the
 * clipped rows and a scroll thumb.
 */
namespace MelveLor
{
	public class SelectLanguagesPopup : Popup
	{
		private int wCell;
		private int hRow;
		/// <summary>
		/// Offset actually used for drawing; it chases cmtoY a fraction at a time in moveCamera.
		/// </summary>
		public float cmY;
		/// <summary>
		/// Target scroll offset that drags and snapping write to.
		/// </summary>
		public float cmtoY;
		public float cmdY;
		public float cmvY;
		/// <summary>
		/// Largest resting offset, list height minus visible height; negative when the rows do not
		/// fill the box.
		/// </summary>
		public float cmYLim;
		public float vY;
		public float dyTran;
		public float pb;
		public float yCamLast;
		private int xClip;
		private int yClip;
		private int wClip;
		private int hClip;
		private bool onOffScroll;
		private int offSetY;
		private int newCmY;
		private int scrollDirect;
		public static SelectLanguagesPopup me;
		private static IAction act;
		/// <summary>
		/// indexSelect is the committed row; indexNewSelect is the row under a tap that is still
		/// pending, -1 when none.
		/// </summary>
		public int indexSelect = -1;
		public int indexNewSelect = -1;
		private int indexOk;
		private bool isTrans;
		
		public SelectLanguagesPopup ()
		{
		}
		/// <summary>
		/// Returns the single shared instance, creating it on first call so later calls keep its
		/// scroll and selection state.
		/// </summary>
		public static SelectLanguagesPopup gI()
		{
			SelectLanguagesPopup result;
			if (SelectLanguagesPopup.me == null)
			{
				SelectLanguagesPopup selectLanguagesPopup = new SelectLanguagesPopup();
				SelectLanguagesPopup.me = selectLanguagesPopup;
				result = selectLanguagesPopup;
			}
			else
			{
				result = SelectLanguagesPopup.me;
			}
			return result;
		}
		public static void StartSelect(IAction action)
		{
			if (MyLanguage.sLang != null)
			{
				SelectLanguagesPopup.act = action;
				SelectLanguagesPopup.gI().Start();
				string code = MyLanguage.currentLang.code;
			}
		}
		/// <summary>
		/// Places a 120x200 box 34 pixels in from the right edge and 10 from the top, then sizes
		/// the scroll range for the current language count.
		/// </summary>
		public void Start()
		{
			int num = 0;
			int num2 = 0;
			int w = CanvasBraroLin.w;
			int h = CanvasBraroLin.h;
			this.w = 120;
			this.h = 200;
			this.x = num + w - 34 - 120;
			this.y = num2 + 10;
			this.setInfo(this.x, this.y, this.w, this.h, MyLanguage.sLang.Length);
			this.Show();
		}
		/// <summary>
		/// Clip area equals the box. With 8 languages, 8*40 - 200 gives a scroll limit of 120.
		/// </summary>
		private void setInfo(int x, int y, int w, int h, int length)
		{
			this.xClip = x;
			this.yClip = y;
			this.wClip = w;
			this.hClip = h;
			this.wCell = 140;
			this.hRow = 40;
			this.cmYLim = (float)length*(float)this.hRow - (float)this.hClip;
		}
		public override void Update()
		{
			base.Update();
			this.moveCamera();
		}
		public override void UpdateKey()
		{
			base.UpdateKey();
			bool isPointerClick = CanvasBraroLin.isPointerClick;
			if (isPointerClick)
			{
				if (CanvasBraroLin.IsPoint(this.xClip, this.yClip, this.wClip, this.hClip))
				{
					this.isTrans = true;
					CanvasBraroLin.isPointerClick = false;
					CanvasBraroLin.pxL = CanvasBraroLin.px;
					CanvasBraroLin.pyL = CanvasBraroLin.py;
					this.pb = this.cmY;
					this.yCamLast = this.cmY;
					this.isTrans = true;
					this.vY = 0f;
					if (CanvasBraroLin.IsPoint(this.xClip, this.yClip, this.wClip, this.hClip))
					{
						// Maps the tap to a row in content space. For example, 50 pixels below the
						// top with cmtoY at 40 gives (50+40)/40 = row 2.
						this.indexNewSelect = (CanvasBraroLin.py - this.yClip + (int)this.cmtoY) / this.hRow;
					}
				}
				else
				{
					if (!CanvasBraroLin.IsPoint(this.xClip, this.yClip, this.wClip, this.hClip))
					{
						CanvasBraroLin.isPointerClick = false;
						if (SelectLanguagesPopup.act != null)
						{
							SelectLanguagesPopup.act.perform();
						}
						base.Done();
					}
				}
			}
			if (this.isTrans)
			{
				// Moving the pointer up gives a positive delta, which scrolls further down the
				// list.
				int num = CanvasBraroLin.pyL - CanvasBraroLin.py;
				CanvasBraroLin.pyL = CanvasBraroLin.py;
				this.vY += (float)num;
				this.vY -= this.vY / 6f;
				this.cmtoY += (float)num;
				// During a drag the target may overshoot either end by a quarter of the box height
				// (50 pixels); moveCamera pulls it back after release.
				if (this.cmtoY < -(float)(this.hClip / 4))
				{
					this.cmtoY = -(float)(this.hClip / 4);
				}
				if (this.cmtoY > this.cmYLim + (float)((int)((float)this.hClip / 4f)))
				{
					this.cmtoY = this.cmYLim + (float)((int)((float)this.hClip / 4f));
				}
				if (CanvasBraroLin.isPointerDown)
				{
					// Once the view has moved more than 10 pixels from where the press began, the
					// gesture counts as a drag and the pending row is dropped.
					if (this.pb < this.cmY - 10f || this.pb > this.cmY + 10f)
					{
						this.indexNewSelect = -1;
					}
				}
				bool isPointerRelease = CanvasBraroLin.isPointerRelease;
				if (isPointerRelease)
				{
					// Hands the release to moveCamera, which applies the fling and snapping on the
					// next Update.
					this.onOffScroll = true;
					if (this.pb < this.cmtoY)
					{
						this.scrollDirect = 1;
					}
					else
					{
						this.scrollDirect = -1;
					}
					this.isTrans = false;
					CanvasBraroLin.isPointerRelease = false;
					if (this.indexNewSelect >= 0 && this.indexNewSelect < MyLanguage.sLang.Length)
					{
						this.indexSelect = this.indexNewSelect;
						this.indexNewSelect = -1;
						if (SelectLanguagesPopup.act != null)
						{
							SelectLanguagesPopup.act.perform();
						}
						base.Done();
					}
				}
			}
		}
		/// <summary>
		/// On release, adds a fling distance to the target, snaps it to a row boundary and clamps
		/// it to 0..cmYLim. On every call, moves cmY about a quarter of the remaining distance.
		/// </summary>
		private void moveCamera()
		{
			if (this.onOffScroll)
			{
				this.onOffScroll = false;
				this.offSetY = 0;
				if (this.cmY < 0f || this.cmY > this.cmYLim)
				{
					if (this.vY > 500f)
					{
						this.vY = 500f;
					}
					else
					{
						if (this.vY < -500f)
						{
							this.vY = -500f;
						}
					}
				}
				// Simulates a decaying fling. Each step adds vY/15 and drops 5% of vY, stopping
				// once |vY| falls under 110. For example, vY 200 first adds 13.
				while (this.vY != 0f)
				{
					this.offSetY += (int)this.vY / 15;
					this.vY -= this.vY / 20f;
					if (SelectLanguagesPopup.abs((int)(this.vY / 10f)) <= 10)
					{
						this.vY = 0f;
					}
				}
				this.newCmY = this.offSetY + (int)this.cmtoY;
				if (this.scrollDirect > 0)
				{
					// Rounds to the nearest row boundary. For example, 65 has a remainder of 25,
					// which is at least 20, so it becomes 80.
					if (this.newCmY % this.hRow >= this.hRow / 2)
					{
						this.newCmY = this.newCmY / this.hRow * this.hRow + this.hRow;
					}
					else
					{
						if (this.newCmY % this.hRow < this.hRow / 2)
						{
							this.newCmY = this.newCmY / this.hRow * this.hRow;
						}
					}
				}
				else
				{
					if (this.scrollDirect < 0)
					{
						if (this.newCmY % this.hRow < this.hRow / 2)
						{
							this.newCmY = this.newCmY / this.hRow * this.hRow;
						}
						else
						{
							this.newCmY = this.newCmY / this.hRow * this.hRow + this.hRow;
						}
					}
				}
				this.scrollDirect = 0;
				if ((float)this.newCmY > this.cmYLim)
				{
					this.newCmY = (int)this.cmYLim;
				}
				if (this.newCmY < 0)
				{
					this.newCmY = 0;
				}
				this.cmtoY = (float)this.newCmY;
			}
			if (this.cmY != this.cmtoY)
			{
				// Multiplying by 4 and shifting right by 4 moves a quarter of the gap each frame.
				// The low four bits stay in cmdY, so small gaps still close over several frames.
				this.cmvY = (float)((int)(this.cmtoY - this.cmY) << 2);
				this.cmdY += this.cmvY;
				this.cmY += (int)this.cmdY >> 4;
				this.cmdY = (int)this.cmdY & 15;
			}
		}
		/// <summary>
		/// Scroll position as a fraction clamped to 0..1, used to place the thumb.
		/// </summary>
		private float calScrowBar()
		{
			float num = 0f;
			num = this.cmY / this.cmYLim;
			if (num > 1f)
			{
				num = 1f;
			}
			if (num < 0f)
			{
				num = 0f;
			}
			return num;
		}
		public override void Paint(MyGraphics g)
		{
			base.Paint(g);
			CanvasBraroLin.ResetTrans(g);
			g.setColor(ResGame.LineColorGT);
			// Draws a 2-pixel track to the right of the box and an 8x8 thumb that travels its
			// height minus 8.
			g.fillRect((float)(this.x + this.w + 10), (float)this.y, 2f, (float)this.h);
			g.fillRect((float)(this.x + this.w + 7), (float)this.y + (float)(this.h - 8) * this.calScrowBar(), 8f, 8f);
			g.drawRect((float)this.x, (float)this.y, (float)this.w, (float)this.h);
			g.setClip(this.xClip, this.yClip, this.wClip, this.hClip);
			// After clipping to the box, shifts the drawing up by cmY so rows can be placed at
			// their content positions.
			g.translate(0f, -this.cmY);
			for (int i = 0; i < MyLanguage.sLang.Length; i++)
			{
				// Pending and committed rows get a filled bar with black, larger text; the others
				// get outlined-color text.
				if (this.indexNewSelect == i || this.indexSelect == i)
				{
					g.setColor(ResGame.LineColorGT);
					g.fillRect((float)this.x, (float)(this.y + i * this.hRow), (float)this.w, (float)this.hRow);
					CanvasBraroLin.fontBook17.DrawString(g, MyLanguage.sLang[i].code.ToUpper(), this.x + this.w / 2, this.y + 16 + i * this.hRow - CanvasBraroLin.fontBook17.getHeight() / 2, FontX.CENTER, ResGame.Black, ResGame.Black, 1);
				}
				else
				{
					CanvasBraroLin.fontBook16.DrawString(g, MyLanguage.sLang[i].code.ToUpper(), this.x + this.w / 2, this.y + 16 + i * this.hRow - CanvasBraroLin.fontBook16.getHeight() / 2, FontX.CENTER, ResGame.LineColorGT, ResGame.LineColorGT, 0);
				}
			}
		}
		public static int abs(int a)
		{
			bool flag = a < 0;
			int result;
			if (flag)
			{
				result = -a;
			}
			else
			{
				result = a;
			}
			return result;
		}
	}
}
