/*
 * Runs the login screen: it builds the username and password fields, handles taps on the
 * remember-me box, the login button, the language box, the sign-up text and the close button, and
 * handles drag-scrolling. UpdateKey works in two phases. A click only arms a flag (isLogin,
 * isLanguages, isTrans), and the action happens on pointer release. Update eases the scroll offset
 * toward its target, and Paint and the hit tests both shift by that same cmY. Validated
 * credentials are optionally kept in PlayerPrefs and passed to MelveLor.Instance.Login. Close only
 * sets a flag that the next Paint acts on.
 */
using UnityEngine;

namespace MelveLor
{
	public class LoginBrarolinScr : MyScreen
	{
		/// <summary>
		/// Paint uses these flags to choose a localized message; isShowMesseageSV is checked last
		/// there, so a server message wins over both.
		/// </summary>
		private bool isErrorUserName = false;

		private bool isErrorPassword = false;

		private bool isShowLanguages = false;

		/// <summary>
		/// Set to 1 when the language box is pressed and dropped to 0 if the pointer goes down
		/// outside it, so the popup opens only when the press stays on the box.
		/// </summary>
		private int indexLang = 0;

		private int indexSelectLang = 0;

		public TField tfUser;

		public TField tfPass;

		private string messeageShow = string.Empty;

		public int sizeW = 0;

		public int sizeH = 0;

		public int posX = 0;

		public int posY = 0;

		private int wLogo = 0;

		private int hLogo = 0;

		/// <summary>
		/// cmY is the painted scroll offset, cmtoY its target, and cmdY the leftover motion in
		/// sixteenths that moveCamera carries between frames.
		/// </summary>
		public float cmY = 0;

		public float cmtoY = 0;

		public float cmdY = 0;

		public float cmvY = 0;

		/// <summary>
		/// SetSize sets this to 600 - h when positive, else 0; for example, h = 500 gives a maximum
		/// scroll of 100.
		/// </summary>
		public float cmYLim;

		public float vY = 0;

		private float time_Show = 0;

		/// <summary>
		/// Set when a drag is released so that moveCamera pulls the overscrolled target back into
		/// [0, cmYLim] once.
		/// </summary>
		private bool onOffScroll = false;

		/// <summary>
		/// Stays 0 or 1 and also indexes ResGame.checkbox, choosing the unchecked or checked image.
		/// </summary>
		public int indexRemember;

		/// <summary>
		/// Set to 1 while the login press is armed; Paint also uses it to pick the label colour.
		/// </summary>
		public int indexLogin;

		public static LoginBrarolinScr me;

		public bool isShowMesseageSV = false;

		private bool isTrans = false;

		private bool isLogin = false;

		/// <summary>
		/// Set by Close; the next Paint draws only the background and clears
		/// CanvasBraroLin.currentScreen.
		/// </summary>
		private bool isPaintRect = false;

		private bool isLanguages = false;

		/// <summary>
		/// Set false while the language popup is open so the code box is not drawn, and set true
		/// again by ActionLang.
		/// </summary>
		public bool isPaintLang = true;

		public LoginBrarolinScr()
		{
			this.x = 0;
			this.y = 0;
			this.w = CanvasBraroLin.w;
			this.h = CanvasBraroLin.h;
			this.SetSize(this.x, this.y, this.w, this.h);
			// The logo height is used as the vertical offset for the fields, checkbox and buttons
			// below it.
			this.wLogo = 200;
			this.hLogo = 200;
		}

		/// <summary>
		/// Lazily creates the shared instance; InitTF passes LoginBrarolinScr.me as the field
		/// owner, so me must already be set by this method.
		/// </summary>
		public static LoginBrarolinScr gI()
		{
			LoginBrarolinScr result;
			if (LoginBrarolinScr.me == null)
			{
				result = new LoginBrarolinScr();
				LoginBrarolinScr.me = result;
			}
			else
			{
				result = LoginBrarolinScr.me;
			}
			return result;
		}

		/// <summary>
		/// Calls base.Show instead of the override, so the typed text and scroll stay as they are
		/// and only the message replaces any validation error.
		/// </summary>
		public void ShowMesseage(string ss)
		{
			this.isShowMesseageSV = true;
			this.isErrorUserName = false;
			this.isErrorPassword = false;
			this.messeageShow = ss;
			base.Show();
		}

		public override void Show()
		{
			Out.Log("Open BraroLin login form");
			// Returning early when already current keeps the typed text from being wiped by
			// InitTF.
			if (CanvasBraroLin.currentScreen == this)
			{
				return;
			}
			this.isPaintRect = false;
			this.isErrorUserName = false;
			this.isErrorPassword = false;
			this.isShowMesseageSV = false;
			this.SetSize(0, 0, CanvasBraroLin.w, CanvasBraroLin.h);
			// InitTF must run before LoadRememberLogin, because loading writes into the newly
			// created fields.
			this.InitTF();
			this.LoadRememberLogin();
			base.Show();
		}

		public void SetSize(int x, int y, int w, int h)
		{
			this.posX = x;
			this.posY = y;
			this.sizeW = w;
			this.sizeH = h;
			// Any resize also resets the scroll to the top.
			this.cmY = (this.cmtoY = 0f);
			this.cmYLim = (float)((600 - h > 0) ? (600 - h) : 0);
		}

		private void InitTF()
		{
			this.isErrorUserName = false;
			this.isErrorPassword = false;
			this.isShowMesseageSV = false;
			// Rebuilding the fields clears their text; with hLogo = 200, the user field sits at
			// y+300 and the password field at y+380.
			this.tfUser = new TField(MyLanguage.currentLang.username, LoginBrarolinScr.me, null);
			this.tfUser.setFocus(false);
			this.tfUser.showSubTextField = true;
			this.tfUser.autoScaleScreen = true;
			this.tfUser.setIputType(ipKeyboard.TEXT);
			this.tfUser.setMaxTextLenght(50);
			this.tfUser.x = this.x + 60;
			this.tfUser.width = this.w - 120;
			this.tfUser.y = this.y + 100 + this.hLogo;
			this.tfUser.height = 60;
			this.tfPass = new TField(MyLanguage.currentLang.password, LoginBrarolinScr.me, null);
			this.tfPass.setFocus(false);
			this.tfPass.showSubTextField = true;
			this.tfPass.autoScaleScreen = true;
			this.tfPass.setIputType(ipKeyboard.PASS);
			this.tfPass.setMaxTextLenght(50);
			this.tfPass.x = this.x + 60;
			// The password field is 90 narrower than the user field.
			this.tfPass.width = this.w - 120 - 90;
			this.tfPass.y = this.y + 180 + this.hLogo;
			this.tfPass.height = 60;
		}

		public override void Update()
		{
			// The camera is moved first so both fields get this frame's offset before they update.
			this.moveCamera();
			this.tfUser.cmY = (int)this.cmY;
			this.tfPass.cmY = (int)this.cmY;
			this.tfUser.Update();
			this.tfPass.Update();
		}

		public override void UpdateKey()
		{
			if (CanvasBraroLin.isPointerClick)
			{
				// The hit area is padded by 15 on every side and toggles between 0 and 1. This
				// test stands outside the else-if chain, so the same tap still reaches the chain
				// below.
				if (CanvasBraroLin.IsPoint(this.x + 60 - 15, this.y + 270 + this.hLogo - 15, (float)(ResGame.checkbox[0].w + 30), (float)(ResGame.checkbox[0].h + 30)))
				{
					CanvasBraroLin.isPointerClick = false;
					this.indexRemember = (this.indexRemember + 1) % 2;
				}
				// This rectangle matches Paint's button, which is centred at y+310+90+hLogo-15+50,
				// shifted up by cmY.
				if (CanvasBraroLin.IsPoint(this.x + this.w / 2 - ResGame.imgButton.w / 2, (float)(this.y + 310 + 90 + this.hLogo - 15 - ResGame.imgButton.h / 2) - this.cmY + 50f, (float)ResGame.imgButton.w, (float)ResGame.imgButton.h))
				{
					CanvasBraroLin.isPointerClick = false;
					this.indexLogin = 1;
					this.isLogin = true;
				}
				else if (CanvasBraroLin.IsPoint(this.x + this.w - 34 - 120, this.y + 10, 120f, 40f))
				{
					CanvasBraroLin.isPointerClick = false;
					this.isLanguages = true;
					this.indexLang = 1;
				}
				else if (CanvasBraroLin.IsPoint((float)(this.x + this.w / 2 - 80), (float)(this.y + 310 + 90 + this.hLogo - 30 + 90 - 15) - this.cmY + 50f, 160f, 60f))
				{
					CanvasBraroLin.isPointerClick = false;
					RegisterBrarolinScr.gI().Show();
				}
				else if (CanvasBraroLin.IsPoint(this.x + 10, this.y + 10, 60f, 60f))
				{
					CanvasBraroLin.isPointerClick = false;
					this.Close();
				}
				else if (CanvasBraroLin.IsPoint(this.x, this.y, this.w, this.h))
				{
					this.isTrans = true;
					CanvasBraroLin.isPointerClick = false;
					CanvasBraroLin.pxL = CanvasBraroLin.px;
					CanvasBraroLin.pyL = CanvasBraroLin.py;
				}
			}
			if (this.isLanguages)
			{
				// Moving the press off the box disarms it, so release does nothing.
				if (CanvasBraroLin.isPointerDown && !CanvasBraroLin.IsPoint(this.x + this.w - 34 - 120, this.y + 10, 120f, 40f))
				{
					this.indexLang = 0;
				}
				if (CanvasBraroLin.isPointerRelease)
				{
					this.isLanguages = false;
					CanvasBraroLin.isPointerRelease = false;
					if (this.indexLang == 1)
					{
						this.indexLang = 0;
						Out.Log("show select languages");
						// The popup opens only once the language list has been loaded.
						if (MyLanguage.sLang != null)
						{
							this.isPaintLang = false;
							SelectLanguagesPopup.StartSelect(new LoginBrarolinScr.ActionLang());
						}
					}
				}
			}
			if (this.isTrans)
			{
				// The previous y minus the current y: dragging up gives a positive value and
				// scrolls the content further down.
				int num = CanvasBraroLin.pyL - CanvasBraroLin.py;
				CanvasBraroLin.pyL = CanvasBraroLin.py;
				this.vY += (float)num;
				this.vY -= this.vY / 6f;
				if (CanvasBraroLin.isPointerDown)
				{
					this.cmtoY += (float)num;
					// While dragging, the target may overscroll by a quarter of the height; with h
					// = 800 the range is [-200, cmYLim + 200].
					if (this.cmtoY < (float)(-this.h / 4))
					{
						this.cmtoY = (float)(-this.h / 4);
					}
					if (this.cmtoY > this.cmYLim + (float)(this.h / 4))
					{
						this.cmtoY = this.cmYLim + (float)(this.h / 4);
					}
				}
				if (CanvasBraroLin.isPointerRelease)
				{
					CanvasBraroLin.isPointerRelease = false;
					this.isTrans = false;
					this.onOffScroll = true;
				}
			}
			if (this.isLogin)
			{
				if (CanvasBraroLin.isPointerDown && !CanvasBraroLin.IsPoint(this.x + this.w / 2 - ResGame.imgButton.w / 2, (float)(this.y + 310 + 90 + this.hLogo - 15 - ResGame.imgButton.h / 2) - this.cmY + 50f, (float)ResGame.imgButton.w, (float)ResGame.imgButton.h))
				{
					this.indexLogin = 0;
				}
				if (CanvasBraroLin.isPointerRelease)
				{
					CanvasBraroLin.isPointerRelease = false;
					this.isLogin = false;
					if (this.indexLogin == 1)
					{
						this.indexLogin = 0;
						this.isErrorUserName = false;
						this.isErrorPassword = false;
						this.isShowMesseageSV = false;
						// The username must be 3 to 20 characters after trimming and pass
						// CheckNameUser on the untrimmed text. The password must also be 3 to 20
						// trimmed characters. Only the first failing check sets its flag, and
						// Login receives the untrimmed text.
						if (this.tfUser.getText().Trim().Length < 3 || this.tfUser.getText().Trim().Length > 20 || !ResGame.CheckNameUser(this.tfUser.getText()))
						{
							this.isErrorUserName = true;
						}
						else if (this.tfPass.getText().Trim().Length < 3 || this.tfPass.getText().Trim().Length > 20)
						{
							this.isErrorPassword = true;
						}
						else
						{
							this.SaveRememberLogin();
							MelveLor.Instance.Login(this.tfUser.getText(), this.tfPass.getText());
						}
					}
				}
			}
		}

		private void SaveRememberLogin()
		{
			// When remember is off, both stored keys are removed rather than left stale.
			if (this.indexRemember == 1)
			{
				PlayerPrefs.SetString("usernameBrarolin", this.tfUser.getText());
				PlayerPrefs.SetString("passBrarolin", this.tfPass.getText());
			}
			else
			{
				PlayerPrefs.DeleteKey("usernameBrarolin");
				PlayerPrefs.DeleteKey("passBrarolin");
			}
		}

		private void LoadRememberLogin()
		{
			string @string = PlayerPrefs.GetString("usernameBrarolin", string.Empty);
			this.tfUser.setText(@string);
			string string2 = PlayerPrefs.GetString("passBrarolin", string.Empty);
			this.tfPass.setText(string2);
			// The box is checked only when a username was stored; otherwise indexRemember keeps
			// its previous value.
			if (@string != string.Empty)
			{
				this.indexRemember = 1;
			}
		}

		public override void Paint(MyGraphics g)
		{
			base.Paint(g);
			// This is the closing frame: the background is drawn once and the screen detaches
			// itself.
			if (this.isPaintRect)
			{
				this.isPaintRect = false;
				CanvasBraroLin.ResetTrans(g);
				g.setColor(ResGame.Black);
				ResGame.paintBackGroundRoom(g, this.x - 50, this.y - 50, this.w + 100, this.h + 100);
				CanvasBraroLin.currentScreen = null;
				return;
			}
			CanvasBraroLin.ResetTrans(g);
			g.setColor(ResGame.Black);
			ResGame.paintBackGroundRoom(g, this.x - 50, this.y - 50, this.w + 100, this.h + 100);
			g.drawScaleHigherImg(ResGame.closeButton, this.x + 10, this.y + 10, 60f, 60f, 0);
			// Content is clipped to the screen and shifted up by cmY, matching the -cmY in
			// UpdateKey's hit tests.
			g.setClip(this.x, this.y, this.w, this.h);
			g.translate(0f, -this.cmY);
			if (this.isPaintLang)
			{
				g.setColor(ResGame.LineColorGT);
				g.drawRect(this.x + this.w - 34 - 120, this.y + 10, 120f, 40f);
				g.drawImage(ResGame.imgButtonArrow, this.x + this.w - ResGame.imgButtonArrow.w - 44, this.y + 26, 0);
				CanvasBraroLin.fontBook16.DrawString(g, MyLanguage.currentLang.code.ToUpper(), this.x + this.w - 34 - 75, this.y + 20, FontX.CENTER, ResGame.LineColorGT, ResGame.LineColorGT, 0);
			}
			g.drawScaleHigherImg(ResGame.logo, this.x + this.w / 2 - 80, this.y + 50 + 40, 140f, 140f, 0);
			g.setColor(ResGame.LineColorGT);
			g.fillRect(this.x + 65, this.tfUser.y + this.tfUser.height - 5, this.w - 130, 2f);
			g.fillRect(this.x + 65, this.tfPass.y + this.tfPass.height - 5, this.w - 130, 2f);
			g.drawImage(ResGame.checkbox[this.indexRemember], this.x + 60, this.y + 270 + this.hLogo, 0);
			CanvasBraroLin.fontBook16.DrawString(g, MyLanguage.currentLang.remember_me, this.x + 90, this.y + 270 + this.hLogo, FontX.LEFT, ResGame.White, ResGame.White, 0);
			g.setColor(ResGame.White);
			string text = string.Empty;
			if (this.isErrorUserName)
			{
				text = MyLanguage.currentLang.msg_username;
			}
			if (this.isErrorPassword)
			{
				text = MyLanguage.currentLang.msg_password;
			}
			if (this.isShowMesseageSV)
			{
				text = this.messeageShow;
			}
			// The message wraps to w - 120, and the lines are drawn 30 apart below the checkbox
			// row.
			string[] array = CanvasBraroLin.fontBold17.splitFontBStrInLine(text, this.w - 120);
			for (int i = 0; i < array.Length; i++)
			{
				CanvasBraroLin.fontBold17.DrawString(g, array[i], this.x + 65, this.y + 250 + 50 + this.hLogo + i * 30, FontX.LEFT, ResGame.Brarolin, ResGame.Brarolin, 0);
			}
			g.drawImage(ResGame.imgButton, this.x + this.w / 2, this.y + 310 + 90 + this.hLogo - 15 + 50, MyGraphics.HCENTER | MyGraphics.VCENTER);
			if (this.indexLogin == 0)
			{
				CanvasBraroLin.fontBook17.DrawString(g, MyLanguage.currentLang.login, this.x + this.w / 2, this.y + 310 + 90 + this.hLogo - 30 + 50, FontX.CENTER, ResGame.Black, ResGame.Black, 1);
			}
			else if (this.indexLogin == 1)
			{
				CanvasBraroLin.fontBook17.DrawString(g, MyLanguage.currentLang.login, this.x + this.w / 2, this.y + 310 + 90 + this.hLogo - 30 + 50, FontX.CENTER, ResGame.YellowFocus, ResGame.YellowFocus, 1);
			}
			CanvasBraroLin.fontBold16.DrawString(g, MyLanguage.currentLang.msg_donthaveaccount, this.x + this.w / 2, this.y + 310 + 90 + this.hLogo - 30 + 60 + 50, FontX.CENTER, ResGame.White, ResGame.White, 0);
			CanvasBraroLin.fontBold16.DrawString(g, MyLanguage.currentLang.signup, this.x + this.w / 2, this.y + 310 + 90 + this.hLogo - 30 + 90 + 50, FontX.CENTER, ResGame.Brarolin, ResGame.Brarolin, 0);
			this.paintTf(g, this.tfUser);
			this.paintTf(g, this.tfPass);
		}

		private void paintTf(MyGraphics g, TField tf)
		{
			CanvasBraroLin.ResetTrans(g);
			// Each field is clipped to its own column and redrawn with the scroll offset, after
			// Paint's own transform is reset.
			g.setClip(tf.x, this.y, tf.width, this.h);
			g.translate(0f, -this.cmY);
			if (tf.paintedText.Trim().Length == 0)
			{
				// The placeholder shows while the field is empty or holds only spaces.
				CanvasBraroLin.fontBook17.DrawString(g, tf.sDefaust, TField.TEXT_GAP_X + tf.offsetX + tf.x, tf.y + tf.height / 2 - 13, FontX.LEFT, ResGame.LineColorGT, ResGame.LineColorGT, 0);
			}
			CanvasBraroLin.fontBook17.DrawString(g, tf.paintedText, TField.TEXT_GAP_X + tf.offsetX + tf.x, tf.y + tf.height / 2 - 13, FontX.LEFT, ResGame.LineColorGT, ResGame.LineColorGT, 0);
			if (tf.isFocused() && !ipKeyboard.isOpen())
			{
				// The blink timer counts down from 1. The caret is drawn while the timer is at or
				// above 0.5 and hidden below that, and the timer resets at 0, giving about half a
				// second on and half a second off.
				this.time_Show -= Time.unscaledDeltaTime;
				if (this.time_Show >= 0.5f)
				{
					g.setColor(33768);
					// Measuring the text plus "a" and then subtracting the width of "a" makes
					// trailing spaces before caretPos count toward the caret's x position.
					g.fillRect(TField.TEXT_GAP_X + tf.offsetX + tf.x + CanvasBraroLin.fontBook17.getWidth(tf.paintedText.Substring(0, tf.caretPos) + "a") - CanvasBraroLin.fontBook17.getWidth("a") - 1f + 1f, (float)(tf.y + 14 + 2), 3f, (float)(tf.height - 28));
				}
				else if (this.time_Show <= 0f)
				{
					this.time_Show = 1f;
				}
			}
		}

		public override void Close()
		{
			// Closing is deferred to Paint, which clears currentScreen on its next call.
			this.isPaintRect = true;
		}

		public override void KeyPressed(int keyCode)
		{
			base.KeyPressed(keyCode);
			// A key goes only to the focused field, and the user field is checked first.
			if (this.tfUser.isFocused())
			{
				this.tfUser.keyPressed(keyCode);
			}
			else if (this.tfPass.isFocused())
			{
				this.tfPass.keyPressed(keyCode);
			}
		}

		public void moveCamera()
		{
			if (this.onOffScroll)
			{
				this.onOffScroll = false;
				if (this.cmtoY > this.cmYLim)
				{
					this.cmtoY = (float)((int)this.cmYLim);
				}
				if (this.cmtoY < 0f)
				{
					this.cmtoY = 0f;
				}
			}
			if (this.cmY != this.cmtoY)
			{
				// The target moves a quarter of the remaining distance per frame, with the
				// remainder kept in the low 4 bits of cmdY. For example, a gap of 100 gives 400,
				// so cmY moves 25 and cmdY becomes 0. A gap of 3 gives 12, so cmY moves 0 and 12
				// is kept; on the next frame 24 moves cmY by 1 and keeps 8.
				this.cmvY = (float)((int)(this.cmtoY - this.cmY) << 2);
				this.cmdY += this.cmvY;
				this.cmY += (float)((int)this.cmdY >> 4);
				this.cmdY = (float)((int)this.cmdY & 15);
			}
		}

		/// <summary>
		/// Callback run when the language popup finishes: it applies a valid selection, shows the
		/// code box again and rebuilds the fields so their placeholders use the new language, which
		/// clears typed text. It then sets the gateway language to the first entry whose code
		/// matches case-insensitively, and leaves it unchanged when none matches.
		/// </summary>
		private class ActionLang : IAction
		{
			public void perform()
			{
				if (MyLanguage.sLang != null && SelectLanguagesPopup.gI().indexSelect >= 0 && MyLanguage.sLang[SelectLanguagesPopup.gI().indexSelect] != null)
				{
					MyLanguage.currentLang = MyLanguage.sLang[SelectLanguagesPopup.gI().indexSelect];
				}
				LoginBrarolinScr.gI().isPaintLang = true;
				LoginBrarolinScr.gI().InitTF();
				string code = MyLanguage.currentLang.code;
				bool flag = false;
				for (int i = 0; i < MyLanguage.gateWayLang.Length && !flag; i++)
				{
					if (code.ToLower() == MyLanguage.gateWayLang[i].code.ToLower())
					{
						MyLanguage.curGWayLang = MyLanguage.gateWayLang[i];
						Out.Log("curGWayLang: " + MyLanguage.curGWayLang.code);
						Out.Log(string.Concat(new object[]
						{
							"curGWayLang username: ",
							MyLanguage.curGWayLang.user_name,
							"  ",
							MyLanguage.gateWayLang[i].user_name
						}));
						flag = true;
					}
				}
			}
		}
	}
}
