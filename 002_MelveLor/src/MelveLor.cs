/*
 * Holds a sign-up screen drawn on CanvasBraroLin, the images, colours and name check it uses, two
 * reply parsers, a screen-scaling helper and the MelveLor component that sends account requests.
 * The screen's UpdateKey reads pointer state, tracks press and release on its buttons and drags a
 * vertical camera offset. On sign-up it checks the three fields, then calls
 * MelveLor.Instance.Register and shows LoadingScr. Update eases cmY toward cmtoY and hands it to
 * the fields, and Paint draws with that offset. MelveLor builds every request with the session
 * token, posts it in a coroutine, and on reply updates UserSession and raises the matching event;
 * Register's reply closes LoadingScr and can show the server's message back on the screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace MelveLor
{
	/// <summary>
	/// A full-screen sign-up form: three input fields, a language box and a sign-up button, laid
	/// out on a fixed column that scrolls vertically by cmY. One instance is kept in me and reached
	/// through gI.
	/// </summary>
	public class RegisterBrarolinScr : MyScreen
	{
		public int indexAgreeTermsOfService;

		/// <summary>
		/// 1 while the sign-up button is held, which also paints its label in YellowFocus; the
		/// press counts only if it is still 1 on release.
		/// </summary>
		public int indexSignUp;

		public int sizeW;

		public int sizeH;

		public int posX;

		public int posY;

		private int wlogo;

		private int hlogo;

		/// <summary>
		/// Current vertical scroll of the content; Paint translates by -cmY, and the sign-up hit
		/// test subtracts it to match.
		/// </summary>
		public float cmY;

		/// <summary>
		/// Scroll target set by dragging; moveCamera moves cmY toward it.
		/// </summary>
		public float cmtoY;

		/// <summary>
		/// Carries the low four bits of the easing step between frames so small remainders are not
		/// lost.
		/// </summary>
		public float cmdY;

		public float cmvY;

		/// <summary>
		/// Largest resting scroll. The content is treated as 700 units tall, so with h 600 this is
		/// 100 and with h 700 or more it is 0.
		/// </summary>
		public float cmYLim;

		public float vY;

		/// <summary>
		/// Set on drag release so the next moveCamera clamps cmtoY back into 0..cmYLim.
		/// </summary>
		private bool onOffScroll;

		/// <summary>
		/// Validation flags set by the sign-up check; Paint shows one message, and isShowMesseageSV
		/// wins over all three.
		/// </summary>
		private bool isErrorUserName;

		private bool isErrorPass;

		private bool isInCorrectPass;

		private bool isAgreeTerms;

		/// <summary>
		/// Filled by gI only after the constructor returns, so it is still null while the first
		/// InitTF runs.
		/// </summary>
		public static RegisterBrarolinScr me;

		public TField tfUser;

		public TField tfPass;

		public TField tfConfirmPass;

		public TField tfEmail;

		public TField tfRefferal;

		/// <summary>
		/// When set, Paint shows messeageShow in place of any validation message.
		/// </summary>
		public bool isShowMesseageSV;

		private string messeageShow = string.Empty;

		/// <summary>
		/// True while a drag that began on empty screen area is in progress.
		/// </summary>
		private bool isTrans;

		/// <summary>
		/// True from a press on the sign-up button until the pointer is released.
		/// </summary>
		private bool isRegister;

		/// <summary>
		/// True from a press on the language box until the pointer is released.
		/// </summary>
		private bool isLanguages;

		public string curNameCountry = string.Empty;

		public string curCodeContry = string.Empty;

		private int indexLang;

		/// <summary>
		/// Hidden while the language popup is open; ActionLang sets it back.
		/// </summary>
		public bool isPaintLang = true;

		/// <summary>
		/// Caret blink timer shared by all fields, counting down from 1 second.
		/// </summary>
		private float time_Show;

		/// <summary>
		/// Set by Close; the next Paint draws only the background and clears
		/// CanvasBraroLin.currentScreen.
		/// </summary>
		private bool isPaintRect;

		/// <summary>
		/// Filled by InitCountry; its first entry becomes the default country.
		/// </summary>
		private List<CountryBraroLin> listCountry;

		/// <summary>
		/// InitCountry must run first because the default country is read from the list. The form
		/// takes the canvas size.
		/// </summary>
		public RegisterBrarolinScr()
		{
			this.InitCountry();
			this.curNameCountry = this.listCountry[0].countryName;
			this.curCodeContry = this.listCountry[0].countryCode;
			this.x = 0;
			this.y = 0;
			this.w = CanvasBraroLin.w;
			this.h = CanvasBraroLin.h;
			this.wlogo = 200;
			this.hlogo = 200;
			this.InitTF();
			this.SetSize(this.x, this.y, this.w, this.h);
		}

		/// <summary>
		/// Creates the single screen on the first call and returns the same one afterwards.
		/// </summary>
		public static RegisterBrarolinScr gI()
		{
			RegisterBrarolinScr result;
			if (RegisterBrarolinScr.me == null)
			{
				RegisterBrarolinScr.me = new RegisterBrarolinScr();
				result = RegisterBrarolinScr.me;
			}
			else
			{
				result = RegisterBrarolinScr.me;
			}
			return result;
		}

		/// <summary>
		/// Clears the three validation flags so Paint shows ss, then calls the base Show, which
		/// bypasses this class's reset of the fields.
		/// </summary>
		public void ShowMesseage(string ss)
		{
			this.isShowMesseageSV = true;
			this.isErrorUserName = false;
			this.isErrorPass = false;
			this.isInCorrectPass = false;
			this.messeageShow = ss;
			base.Show();
		}

		/// <summary>
		/// Scroll is reset to the top each time the size is set, so Show always opens the form
		/// unscrolled.
		/// </summary>
		public void SetSize(int x, int y, int w, int h)
		{
			this.posX = x;
			this.posY = y;
			this.sizeW = w;
			this.sizeH = h;
			this.cmY = (this.cmtoY = 0f);
			this.cmYLim = (float)((700 - h <= 0) ? 0 : (700 - h));
		}

		/// <summary>
		/// Opening the screen while it is already current does nothing. Otherwise the flags are
		/// cleared and InitTF builds new fields, so text from an earlier visit is dropped.
		/// </summary>
		public override void Show()
		{
			Out.Log("Open BraroLin register form");
			if (CanvasBraroLin.currentScreen == this)
			{
				return;
			}
			this.isPaintRect = false;
			this.isShowMesseageSV = false;
			this.isErrorUserName = false;
			this.isErrorPass = false;
			this.isInCorrectPass = false;
			this.SetSize(0, 0, CanvasBraroLin.w, CanvasBraroLin.h);
			this.InitTF();
			base.Show();
		}

		/// <summary>
		/// Builds new TField objects on each call, so any typed text is lost; ActionLang calls it
		/// too, so the labels follow the chosen language. The fields sit 80 units apart below the
		/// logo: with hlogo 200, their tops are at y+300, y+380 and y+460.
		/// </summary>
		private void InitTF()
		{
			this.isShowMesseageSV = false;
			this.isErrorUserName = false;
			this.isErrorPass = false;
			this.isInCorrectPass = false;
			// RegisterBrarolinScr.me is null during the constructor's call, so fields made then
			// get null as their second argument; Show rebuilds them once me is set.
			this.tfUser = new TField(MyLanguage.currentLang.username, RegisterBrarolinScr.me, null);
			this.tfUser.setFocus(false);
			this.tfUser.showSubTextField = true;
			this.tfUser.autoScaleScreen = true;
			this.tfUser.setIputType(ipKeyboard.TEXT);
			this.tfUser.setMaxTextLenght(50);
			this.tfUser.x = this.x + 60;
			this.tfUser.width = this.w - 200;
			this.tfUser.y = this.y + 100 + this.hlogo;
			this.tfUser.height = 60;
			this.tfPass = new TField(MyLanguage.currentLang.password, RegisterBrarolinScr.me, null);
			this.tfPass.setFocus(false);
			this.tfPass.showSubTextField = true;
			this.tfPass.autoScaleScreen = true;
			this.tfPass.setIputType(ipKeyboard.PASS);
			this.tfPass.setMaxTextLenght(50);
			this.tfPass.x = this.x + 60;
			this.tfPass.width = this.w - 200;
			this.tfPass.y = this.y + 180 + this.hlogo;
			this.tfPass.height = 60;
			this.tfConfirmPass = new TField(MyLanguage.currentLang.confirm, RegisterBrarolinScr.me, null);
			this.tfConfirmPass.setFocus(false);
			this.tfConfirmPass.showSubTextField = true;
			this.tfConfirmPass.autoScaleScreen = true;
			this.tfConfirmPass.setIputType(ipKeyboard.PASS);
			this.tfConfirmPass.setMaxTextLenght(50);
			this.tfConfirmPass.x = this.x + 60;
			this.tfConfirmPass.width = this.w - 200;
			this.tfConfirmPass.y = this.y + 260 + this.hlogo;
			this.tfConfirmPass.height = 60;
			this.tfEmail = new TField(string.Empty, RegisterBrarolinScr.me, null);
			this.tfEmail.setFocus(false);
			this.tfEmail.showSubTextField = true;
			this.tfEmail.autoScaleScreen = true;
			this.tfEmail.setIputType(ipKeyboard.TEXT);
			this.tfEmail.setMaxTextLenght(50);
		}

		/// <summary>
		/// moveCamera runs before the fields get cmY, so they use this frame's scroll.
		/// </summary>
		public override void Update()
		{
			this.moveCamera();
			this.tfUser.cmY = (int)this.cmY;
			this.tfPass.cmY = (int)this.cmY;
			this.tfConfirmPass.cmY = (int)this.cmY;
			this.tfUser.Update();
			this.tfPass.Update();
			this.tfConfirmPass.Update();
		}

		/// <summary>
		/// Handles a pointer click by testing the close button, the language box and the sign-up
		/// button in that order; a click anywhere else starts a drag. Each hit clears
		/// isPointerClick so the later tests skip it.
		/// </summary>
		public override void UpdateKey()
		{
			if (CanvasBraroLin.isPointerClick)
			{
				if (CanvasBraroLin.IsPoint(this.x + 10, this.y + 10, 60f, 60f))
				{
					CanvasBraroLin.isPointerClick = false;
					this.Close();
				}
				else if (CanvasBraroLin.IsPoint(this.x + this.w - 34 - 120, this.y + 10, 120f, 40f))
				{
					CanvasBraroLin.isPointerClick = false;
					this.isLanguages = true;
					this.indexLang = 1;
				}
				else if (CanvasBraroLin.IsPoint(this.x + this.w / 2 - ResGame.imgButton.w / 2, this.y + 390 + 65 + this.hlogo - ResGame.imgButton.h / 2 - this.cmY, (float)ResGame.imgButton.w, (float)ResGame.imgButton.h))
				{
					// This hit box is shifted up by cmY because the button is drawn in scrolled
					// content, unlike the close and language boxes.
					CanvasBraroLin.isPointerClick = false;
					this.isRegister = true;
					this.indexSignUp = 1;
				}
				else if (CanvasBraroLin.IsPoint(this.x, this.y, this.w, this.h))
				{
					// The drag starts from the current pointer y; pyL then holds the last y seen.
					this.isTrans = true;
					CanvasBraroLin.isPointerClick = false;
					CanvasBraroLin.pxL = CanvasBraroLin.px;
					CanvasBraroLin.pyL = CanvasBraroLin.py;
				}
			}
			if (this.isLanguages)
			{
				// Sliding off the box while the pointer is held cancels the press, so the release
				// then does nothing.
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
						// The popup opens only once a language list is present in
						// MyLanguage.sLang.
						if (MyLanguage.sLang != null)
						{
							SelectLanguagesPopup.StartSelect(new RegisterBrarolinScr.ActionLang());
							this.isPaintLang = false;
						}
					}
				}
			}
			if (this.isRegister)
			{
				if (CanvasBraroLin.isPointerDown && !CanvasBraroLin.IsPoint(this.x + this.w / 2 - ResGame.imgButton.w / 2, this.y + 390 + 65 + this.hlogo - ResGame.imgButton.h / 2 - this.cmY, (float)ResGame.imgButton.w, (float)ResGame.imgButton.h))
				{
					this.indexSignUp = 0;
				}
				if (CanvasBraroLin.isPointerRelease)
				{
					CanvasBraroLin.isPointerRelease = false;
					this.isRegister = false;
					if (this.indexSignUp == 1)
					{
						this.indexSignUp = 0;
						this.isShowMesseageSV = false;
						this.isInCorrectPass = false;
						this.isErrorUserName = false;
						this.isErrorPass = false;
						// The username must be 3 to 20 characters after trimming and must pass
						// CheckNameUser on the raw text, so leading or trailing spaces fail it.
						// Checks stop at the first failure: for example, 'ab' sets only
						// isErrorUserName.
						if (this.tfUser.getText().Trim().Length < 3 || this.tfUser.getText().Trim().Length > 20 || !ResGame.CheckNameUser(this.tfUser.getText()))
						{
							this.isErrorUserName = true;
							return;
						}
						// The password's length is counted trimmed, but the untrimmed text is the
						// one compared and sent.
						if (this.tfPass.getText().Trim().Length < 3 || this.tfPass.getText().Trim().Length > 20)
						{
							this.isErrorPass = true;
							return;
						}
						// The confirmation must match exactly, case and spaces included.
						if (this.tfPass.getText() != this.tfConfirmPass.getText())
						{
							this.isInCorrectPass = true;
							return;
						}
						// Only the username and password come from the form; the other fields are
						// sent empty, with Gender.Other. Register's reply closes the LoadingScr
						// shown next.
						MelveLor.Instance.Register(this.tfUser.getText(), this.tfPass.getText(), string.Empty, string.Empty, string.Empty, string.Empty, Gender.Other, string.Empty);
						LoadingScr.gI().Show();
					}
				}
			}
			if (this.isTrans)
			{
				// Moving the finger up gives a positive num and scrolls the content down: py going
				// from 500 to 480 adds 20 to cmtoY.
				int num = CanvasBraroLin.pyL - CanvasBraroLin.py;
				CanvasBraroLin.pyL = CanvasBraroLin.py;
				this.vY += (float)num;
				this.vY -= this.vY / 6f;
				if (CanvasBraroLin.isPointerDown)
				{
					this.cmtoY += (float)num;
					// While the pointer is held, the target may overshoot either end by a quarter
					// screen; with h 600 that is -150 to cmYLim + 150.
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
					// The overshoot is clamped on the next moveCamera, so the content eases back
					// into range.
					this.onOffScroll = true;
				}
			}
		}

		/// <summary>
		/// Draws one field's text inside its own column with the scroll applied. A blinking caret
		/// is added when the field has focus and the on-screen keyboard is closed.
		/// </summary>
		private void paintTf(MyGraphics g, TField tf)
		{
			CanvasBraroLin.ResetTrans(g);
			g.setClip(tf.x, this.y, tf.width, this.h);
			g.translate(0f, -this.cmY);
			// Empty text shows the field's placeholder.
			if (tf.paintedText.Trim().Length == 0)
			{
				CanvasBraroLin.fontBook17.DrawString(g, tf.sDefaust, TField.TEXT_GAP_X + tf.offsetX + tf.x, tf.y + tf.height / 2 - 13, FontX.LEFT, ResGame.LineColorGT, ResGame.LineColorGT, 0);
			}
			CanvasBraroLin.fontBook17.DrawString(g, tf.paintedText, TField.TEXT_GAP_X + tf.offsetX + tf.x, tf.y + tf.height / 2 - 13, FontX.LEFT, ResGame.LineColorGT, ResGame.LineColorGT, 0);
			if (tf.isFocused() && !ipKeyboard.isOpen())
			{
				this.time_Show -= Time.unscaledDeltaTime;
				// The caret shows for the first half of each 1-second cycle: it is drawn while the
				// timer is between 0.5 and 1, hidden below that, and the timer is reset to 1 at 0.
				if (this.time_Show >= 0.5f)
				{
					g.setColor(33768);
					// The caret x is the width of the text before caretPos, measured with an 'a'
					// appended and that 'a's width taken off.
					g.fillRect((float)(TField.TEXT_GAP_X + tf.offsetX + tf.x + CanvasBraroLin.fontBook17.getWidth(tf.paintedText.Substring(0, tf.caretPos) + "a") - CanvasBraroLin.fontBook17.getWidth("a") - 1 + 1), (float)(tf.y + 14 + 2), 3f, (float)(tf.height - 28));
				}
				else if (this.time_Show <= 0f)
				{
					this.time_Show = 1f;
				}
			}
		}

		/// <summary>
		/// Closing is deferred: this only marks the screen, and Paint finishes the close on the
		/// next frame.
		/// </summary>
		public override void Close()
		{
			this.isPaintRect = true;
		}

		/// <summary>
		/// The background and close button are drawn before the clip and translate; everything
		/// after them uses the scrolled, clipped space.
		/// </summary>
		public override void Paint(MyGraphics g)
		{
			base.Paint(g);
			if (this.isPaintRect)
			{
				// The flag is cleared so the closing branch runs for a single frame.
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
			g.setClip(this.x, this.y, this.w, this.h);
			g.translate(0f, -this.cmY);
			g.drawScaleHigherImg(ResGame.logo, this.x + this.w / 2 - 80, this.y + 50 + 40, 140f, 140f, 0);
			if (this.isPaintLang)
			{
				g.setColor(ResGame.LineColorGT);
				g.drawRect((float)(this.x + this.w - 34 - 120), (float)(this.y + 10), 120f, 40f);
				g.drawImage(ResGame.imgButtonArrow, this.x + this.w - ResGame.imgButtonArrow.w - 44, this.y + 26, 0);
				CanvasBraroLin.fontBook16.DrawString(g, MyLanguage.currentLang.code.ToUpper(), this.x + this.w - 34 - 75, this.y + 20, FontX.CENTER, ResGame.LineColorGT, ResGame.LineColorGT, 0);
			}
			g.setColor(ResGame.LineColorGT);
			g.fillRect((float)(this.x + 65), (float)(this.tfUser.y + this.tfUser.height - 5), (float)(this.w - 130), 2f);
			g.fillRect((float)(this.x + 65), (float)(this.tfPass.y + this.tfPass.height - 5), (float)(this.w - 130), 2f);
			g.fillRect((float)(this.x + 65), (float)(this.tfConfirmPass.y + this.tfConfirmPass.height - 5), (float)(this.w - 130), 2f);
			string text = string.Empty;
			// Later checks overwrite earlier ones, so the server message wins, then the confirm,
			// password and username messages in that order.
			if (this.isErrorUserName)
			{
				text = MyLanguage.currentLang.msg_username;
			}
			if (this.isErrorPass)
			{
				text = MyLanguage.currentLang.msg_password;
			}
			if (this.isInCorrectPass)
			{
				text = MyLanguage.currentLang.msg_confirm;
			}
			if (this.isShowMesseageSV)
			{
				text = this.messeageShow;
			}
			// The message is wrapped to w - 120 and drawn 30 units per line, starting just below
			// the confirm field (y + 525 with hlogo 200).
			string[] array = CanvasBraroLin.fontBold17.splitFontBStrInLine(text, this.w - 120);
			for (int i = 0; i < array.Length; i++)
			{
				CanvasBraroLin.fontBold17.DrawString(g, array[i], this.x + 60 + 10, this.y + 390 + 10 - 75 + this.hlogo + i * 30, FontX.LEFT, ResGame.Brarolin, ResGame.Brarolin, 0);
			}
			// Centre of the sign-up button, y + 655 with hlogo 200; UpdateKey's hit box uses the
			// same point.
			g.drawImage(ResGame.imgButton, this.x + this.w / 2, this.y + 390 + 65 + this.hlogo, MyGraphics.HCENTER | MyGraphics.VCENTER);
			if (this.indexSignUp == 0)
			{
				CanvasBraroLin.fontBook17.DrawString(g, MyLanguage.currentLang.signup, this.x + this.w / 2, this.y + 390 + 65 + this.hlogo - 15, FontX.CENTER, ResGame.Black, ResGame.Black, 1);
			}
			else if (this.indexSignUp == 1)
			{
				CanvasBraroLin.fontBook17.DrawString(g, MyLanguage.currentLang.signup, this.x + this.w / 2, this.y + 390 + 65 + this.hlogo - 15, FontX.CENTER, ResGame.YellowFocus, ResGame.YellowFocus, 1);
			}
			this.paintTf(g, this.tfUser);
			this.paintTf(g, this.tfPass);
			this.paintTf(g, this.tfConfirmPass);
		}

		/// <summary>
		/// Eases cmY toward cmtoY in fixed point. The gap times 4 is added to cmdY, cmY moves by
		/// cmdY / 16, and cmdY keeps the remainder, so each frame covers about a quarter of the
		/// gap. Going from 0 to 100, cmY first moves 25, then 300 / 16 = 18 with 12 carried.
		/// </summary>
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
				this.cmvY = (float)((int)(this.cmtoY - this.cmY) << 2);
				this.cmdY += this.cmvY;
				this.cmY += (float)((int)this.cmdY >> 4);
				this.cmdY = (float)((int)this.cmdY & 15);
			}
		}

		/// <summary>
		/// Keys go to the first focused field, in form order.
		/// </summary>
		public override void KeyPressed(int keyCode)
		{
			base.KeyPressed(keyCode);
			if (this.tfUser.isFocused())
			{
				this.tfUser.keyPressed(keyCode);
			}
			else if (this.tfPass.isFocused())
			{
				this.tfPass.keyPressed(keyCode);
			}
			else if (this.tfConfirmPass.isFocused())
			{
				this.tfConfirmPass.keyPressed(keyCode);
			}
		}

		/// <summary>
		/// Builds the country choices; order matters because the first entry is the default.
		/// </summary>
		private void InitCountry()
		{
			this.listCountry = new List<CountryBraroLin>();
			CountryBraroLin item = new CountryBraroLin("SG", "Singapore");
			this.listCountry.Add(item);
			item = new CountryBraroLin("MY", "Malaysia");
			this.listCountry.Add(item);
			item = new CountryBraroLin("BN", "Brunei");
			this.listCountry.Add(item);
			item = new CountryBraroLin("PH", "Philippines");
			this.listCountry.Add(item);
			item = new CountryBraroLin("TH", "Thailand");
			this.listCountry.Add(item);
			item = new CountryBraroLin("VN", "Vietnam");
			this.listCountry.Add(item);
			item = new CountryBraroLin("ID", "Indonesia");
			this.listCountry.Add(item);
			item = new CountryBraroLin("KH", "Cambodia");
			this.listCountry.Add(item);
			item = new CountryBraroLin("KR", "한국 (Korea)");
			this.listCountry.Add(item);
			item = new CountryBraroLin("JP", "日本 (Japan)");
			this.listCountry.Add(item);
			item = new CountryBraroLin("CN", "中国 (China)");
			this.listCountry.Add(item);
			item = new CountryBraroLin("HK", "香港 (Hong Kong)");
			this.listCountry.Add(item);
			item = new CountryBraroLin("MO", "澳門 (Macau)");
			this.listCountry.Add(item);
			item = new CountryBraroLin("TW", "台灣 (Taiwan)");
			this.listCountry.Add(item);
			item = new CountryBraroLin("AU", "Australia");
			this.listCountry.Add(item);
			item = new CountryBraroLin("NZ", "New Zealand");
			this.listCountry.Add(item);
			item = new CountryBraroLin("IN", "India");
			this.listCountry.Add(item);
		}

		/// <summary>
		/// Runs when a language is picked in SelectLanguagesPopup.
		/// </summary>
		private class ActionLang : IAction
		{
			public ActionLang()
			{
			}

			/// <summary>
			/// Applies the chosen language only for a non-negative index with a non-null entry. It
			/// then rebuilds the fields so their labels switch and shows the language box again.
			/// Finally it sets curGWayLang to the first gateway language whose code matches
			/// case-insensitively; with no match, curGWayLang keeps its old value.
			/// </summary>
			public void perform()
			{
				if (MyLanguage.sLang != null && SelectLanguagesPopup.gI().indexSelect >= 0 && MyLanguage.sLang[SelectLanguagesPopup.gI().indexSelect] != null)
				{
					MyLanguage.currentLang = MyLanguage.sLang[SelectLanguagesPopup.gI().indexSelect];
				}
				RegisterBrarolinScr.gI().InitTF();
				RegisterBrarolinScr.gI().isPaintLang = true;
				string code = MyLanguage.currentLang.code;
				bool flag = false;
				for (int i = 0; i < MyLanguage.gateWayLang.Length; i++)
				{
					if (!flag)
					{
						if (code.ToLower() == MyLanguage.gateWayLang[i].code.ToLower())
						{
							MyLanguage.curGWayLang = MyLanguage.gateWayLang[i];
							Out.Log("curGWayLang: " + MyLanguage.curGWayLang.code);
							flag = true;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// A profile reply that also carries the new session token, which SetSession stores.
	/// </summary>
	public class RegisterResult : ProfileResult
	{
		public RegisterResult()
		{
		}

		public string Session { get; set; }

		protected override void OnParse(JSONObject json)
		{
			base.OnParse(json);
			this.Session = json.GetField("session").str;
		}
	}

	/// <summary>
	/// Shared colours, images and the user-name check for the SDK screens. LoadGlobalImg must run
	/// before any paint that uses these images.
	/// </summary>
	public class ResGame
	{
		/// <summary>
		/// Colours are RGB ints passed to setColor and DrawString; Black is left at 0.
		/// </summary>
		public static int White = 16777215;

		public static int Black;

		public static int Brarolin = 15583539;

		public static int YellowFocus = 16709769;

		public static int LineColorGT = 11316661;

		public static int BlueToken = 5352909;

		public static int Red = 16711680;

		private const string correctChar = "1234567890QWERTYUIOPASDFGHJKLZXCVBNMqwertyuiopasdfghjklzxcvbnm._-";

		private static Image[] subBox;

		public static Image[] buttonO;

		public static Image[] buttonG;

		public static Image[] btFace;

		public static Image[] checkbox;

		public static Image closeImg;

		public static Image ic_pass;

		public static Image ic_user;

		public static Image logo;

		public static Image imgButton;

		public static Image imgButtonArrow;

		public static Image imgWhiteBoder;

		public static Image closeButton;

		public static Image imgBack;

		public static Image imgClose;

		public static Image imgTransBlack;

		public static Image imgPToken;

		public static Image yButton;

		public static Image wButton;

		public static Image bButton;

		public static Image imgLoading;

		public static Image imgFail;

		public static Image imgSuccess;

		public static Image imgPCoin;

		public static Image imgRedSquare;

		public static Image[] imgYBg;

		public static Image[] imgWBg;

		public static string sPath = "BraroLin/";

		/// <summary>
		/// All image paths sit under sPath; array images get their index appended to the path.
		/// </summary>
		public static void LoadGlobalImg()
		{
			subBox = ResGame.CreateArrayImage(ResGame.sPath + "Img/Popup/po_0", 9);
			buttonO = ResGame.CreateArrayImage(ResGame.sPath + "Img/Popup/bt_Cancel_", 2);
			buttonG = ResGame.CreateArrayImage(ResGame.sPath + "Img/Popup/bt_Normal_", 2);
			btFace = ResGame.CreateArrayImage(ResGame.sPath + "Img/FaceB/bt_faces", 2);
			checkbox = ResGame.CreateArrayImage(ResGame.sPath + "Img/Brarolin/box_check", 2);
			ResGame.closeImg = Image.CreateImagePNG(ResGame.sPath + "Img/Brarolin/Close");
			ResGame.ic_pass = Image.CreateImagePNG(ResGame.sPath + "Img/Brarolin/ic_pass");
			ResGame.ic_user = Image.CreateImagePNG(ResGame.sPath + "Img/Brarolin/ic_user");
			ResGame.logo = Image.CreateImagePNG(ResGame.sPath + "Img/Brarolin/PlayToken- Logo");
			ResGame.imgButton = Image.CreateImagePNG(ResGame.sPath + "Img/Brarolin/button");
			ResGame.imgButtonArrow = Image.CreateImagePNG(ResGame.sPath + "Img/Brarolin/buttonArrow");
			ResGame.closeButton = Image.CreateImagePNG(ResGame.sPath + "Img/Popup/CloseButtonWhite");
			ResGame.imgYBg = ResGame.CreateArrayImage(ResGame.sPath + "Img/GateWay/bg", 5);
			ResGame.imgWBg = ResGame.CreateArrayImage(ResGame.sPath + "Img/GateWay/bgW", 5);
			ResGame.imgBack = Image.CreateImagePNG(ResGame.sPath + "Img/GateWay/Back");
			ResGame.imgClose = Image.CreateImagePNG(ResGame.sPath + "Img/GateWay/Close");
			ResGame.imgTransBlack = Image.CreateImagePNG(ResGame.sPath + "Img/GateWay/BlackTrans");
			ResGame.imgPToken = Image.CreateImagePNG(ResGame.sPath + "Img/GateWay/PToken");
			ResGame.wButton = Image.CreateImagePNG(ResGame.sPath + "Img/GateWay/WButton");
			ResGame.yButton = Image.CreateImagePNG(ResGame.sPath + "Img/GateWay/YButton");
			ResGame.bButton = Image.CreateImagePNG(ResGame.sPath + "Img/GateWay/BButton");
			ResGame.imgLoading = Image.CreateImagePNG(ResGame.sPath + "Img/GateWay/loading");
			ResGame.imgFail = Image.CreateImagePNG(ResGame.sPath + "Img/GateWay/failure");
			ResGame.imgSuccess = Image.CreateImagePNG(ResGame.sPath + "Img/GateWay/success");
			ResGame.imgPCoin = Image.CreateImagePNG(ResGame.sPath + "Img/GateWay/P-coin");
			ResGame.imgRedSquare = Image.CreateImagePNG(ResGame.sPath + "Img/GateWay/redSquare");
		}

		/// <summary>
		/// Loads path + index into each slot: path 'BraroLin/Img/Popup/po_0' with length 9 loads
		/// po_00 to po_08.
		/// </summary>
		public static Image[] CreateArrayImage(string path, int length)
		{
			Image[] array = new Image[length];
			for (int i = 0; i < length; i++)
			{
				array[i] = Image.CreateImagePNG(path + i);
			}
			return array;
		}

		/// <summary>
		/// Draws a nine-slice box from subBox. Corners 0, 2, 6 and 8 keep their own size, edges 1,
		/// 3, 5 and 7 stretch along their side, and centre 4 stretches both ways. subBox[0]'s size
		/// serves as the border on every side, so with w 400 and a 20-wide corner the top edge
		/// spans 360.
		/// </summary>
		public static void paintBackGroundRoom(MyGraphics g, int x, int y, int w, int h)
		{
			CanvasBraroLin.ResetTrans(g);
			g.drawImage(ResGame.subBox[0], x, y, 0);
			g.drawImageScale(ResGame.subBox[1], x + ResGame.subBox[0].w, y, w - 2 * ResGame.subBox[0].w, ResGame.subBox[1].h, MyGraphics.TRANS_NONE);
			g.drawImage(ResGame.subBox[2], x + w - ResGame.subBox[2].w, y, 0);
			g.drawImageScale(ResGame.subBox[3], x + w - ResGame.subBox[0].w, y + ResGame.subBox[0].h, ResGame.subBox[3].h, h - 2 * ResGame.subBox[0].h, MyGraphics.TRANS_NONE);
			g.drawImageScale(ResGame.subBox[4], x + ResGame.subBox[0].w, y + ResGame.subBox[0].h, w - 2 * ResGame.subBox[0].w, h - 2 * ResGame.subBox[0].h, MyGraphics.TRANS_NONE);
			g.drawImageScale(ResGame.subBox[5], x, y + ResGame.subBox[0].h, ResGame.subBox[5].w, h - 2 * ResGame.subBox[0].h, MyGraphics.TRANS_NONE);
			g.drawImage(ResGame.subBox[6], x, y + h - ResGame.subBox[0].h, 0);
			g.drawImageScale(ResGame.subBox[7], x + ResGame.subBox[0].w, y + h - ResGame.subBox[0].h, w - 2 * ResGame.subBox[0].w, ResGame.subBox[7].h, MyGraphics.TRANS_NONE);
			g.drawImage(ResGame.subBox[8], x + w - ResGame.subBox[0].w, y + h - ResGame.subBox[0].h, 0);
		}

		/// <summary>
		/// Accepts a non-empty name made only of English letters, digits, '.', '_' and '-' that
		/// does not start with one of those three symbols: 'ab.c' passes, while '_ab' and 'a b'
		/// fail.
		/// </summary>
		public static bool CheckNameUser(string st)
		{
			bool result;
			if (st == string.Empty)
			{
				result = false;
			}
			else
			{
				char c = st[0];
				if (c.ToString() == "." || c.ToString() == "_" || c.ToString() == "-")
				{
					result = false;
				}
				else
				{
					foreach (char c2 in st)
					{
						if (!"1234567890QWERTYUIOPASDFGHJKLZXCVBNMqwertyuiopasdfghjklzxcvbnm._-".Contains(c2.ToString()))
						{
							return false;
						}
					}
					result = true;
				}
			}
			return result;
		}
	}

	/// <summary>
	/// Reads saved_at into SavedAt as a long.
	/// </summary>
	public class SaveProgressResult : Result
	{
		public long SavedAt { get; set; }

		protected override void OnParse(JSONObject json)
		{
			base.OnParse(json);
			this.SavedAt = Convert.ToInt64(json.GetValue("saved_at"));
		}
	}

	/// <summary>
	/// Maps screen pixels to a virtual space 800 units tall, whose width follows the screen's
	/// aspect.
	/// </summary>
	public class ScaleGUI
	{
		public static bool scaleScreen;

		public static float WIDTH;

		public static float HEIGHT;

		public static float scaleH;

		public static bool isAndroid = true;

		private static List<Matrix4x4> stack = new List<Matrix4x4>();

		public static int numScale = 1;

		/// <summary>
		/// Both branches give scaleH = Screen.height / 800, and scaling is always turned on. A 1000
		/// by 500 screen gives scaleH 0.625, WIDTH 1600 and HEIGHT 800; fractional sizes are
		/// rounded up to the next whole number.
		/// </summary>
		public static void initScaleGUI()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				ScaleGUI.isAndroid = true;
			}
			ScaleGUI.scaleScreen = false;
			ScaleGUI.numScale = 1;
			float scaleH;
			if (ScaleGUI.isAndroid)
			{
				scaleH = (float)Screen.height / 800f;
			}
			else
			{
				scaleH = (float)Screen.height / 800f;
			}
			ScaleGUI.scaleScreen = true;
			ScaleGUI.scaleH = scaleH;
			float num = (float)Screen.width;
			float num2 = (float)Screen.height;
			ScaleGUI.WIDTH = num / ScaleGUI.scaleH;
			ScaleGUI.HEIGHT = num2 / ScaleGUI.scaleH;
			int num3 = (int)ScaleGUI.WIDTH;
			int num4 = (int)ScaleGUI.HEIGHT;
			if ((float)num3 < ScaleGUI.WIDTH)
			{
				ScaleGUI.WIDTH = (float)(num3 + 1);
			}
			if ((float)num4 < ScaleGUI.HEIGHT)
			{
				ScaleGUI.HEIGHT = (float)(num4 + 1);
			}
			Out.Log(string.Concat(new object[]
			{
				"w & h: ",
				ScaleGUI.WIDTH,
				"   ",
				ScaleGUI.HEIGHT
			}));
		}

		/// <summary>
		/// Turns a screen x into virtual units: on the 1000-wide screen above, 500 becomes 800. The
		/// value is unchanged when scaling is off.
		/// </summary>
		public static float scaleX(float x)
		{
			float result;
			if (!ScaleGUI.scaleScreen)
			{
				result = x;
			}
			else
			{
				x = x * ScaleGUI.WIDTH / (float)Screen.width;
				result = x;
			}
			return result;
		}

		/// <summary>
		/// Turns a screen y into virtual units the same way, using HEIGHT and Screen.height.
		/// </summary>
		public static float scaleY(float y)
		{
			float result;
			if (!ScaleGUI.scaleScreen)
			{
				result = y;
			}
			else
			{
				y = y * ScaleGUI.HEIGHT / (float)Screen.height;
				result = y;
			}
			return result;
		}
	}

	/// <summary>
	/// The SDK's entry point: one object kept across scenes, made on first use. Each call posts a
	/// WWWForm to the account server and raises its event with the parsed result. At its start it
	/// fetches the app's info and the login screens' language lists (isGetAppInfo tells they are in).
	/// </summary>
	public class MelveLor : MonoBehaviour
	{
		/// <summary>
		/// Signature of every result event; handlers get the parsed reply, failed ones included.
		/// </summary>
		public delegate void ResponseResultHandler(IResult result);

		/// <summary>
		/// Base addresses of the account server, ending in '/'; UseLiveServer picks one. The start and
		/// the tests point both at their own server.
		/// </summary>
		public static string LiveServerAddress = "https://account.example/live/";

		/// <summary>
		/// Used when UseLiveServer is false.
		/// </summary>
		public static string DevServerAddress = "https://account.example/dev/";

		public static bool isInitSecretStartTracker;

		/// <summary>
		/// Set only by Instance.
		/// </summary>
		private static MelveLor instance;

		/// <summary>
		/// 0 Android, 1 iOS: BraroLinAnalytics picks the native plugin by it.
		/// </summary>
		public int TYPE_DEVICE;

		/// <summary>
		/// Chooses the base address for each request at the moment it is sent.
		/// </summary>
		public bool UseLiveServer;

		public bool isGetAppInfo;

		public string App_Name = string.Empty;

		public string App_ID = string.Empty;

		public string Game_ID = string.Empty;

		public string AppId_Android = string.Empty;

		public string AppId_iOS = string.Empty;

		public string VersionAndroid = string.Empty;

		public string VersionIOS = string.Empty;

		/// <summary>
		/// Holds the token sent with every request and the signed-in profile; SetSession and LogOut
		/// change it.
		/// </summary>
		public Session UserSession = new Session();

		/// <summary>
		/// Each event fires once per reply, whether or not the request succeeded.
		/// </summary>
		public event ResponseResultHandler OnLogin;
		public event ResponseResultHandler OnRegister;
		public event ResponseResultHandler OnLogOut;
		public event ResponseResultHandler OnGetUnFullFilledExchanges;
		public event ResponseResultHandler OnFullFillExchange;
		public event ResponseResultHandler OnUpdateExternalExchange;
		public event ResponseResultHandler OnRejectExchange;
		public event ResponseResultHandler OnGetProgress;
		public event ResponseResultHandler OnSaveProgress;
		public event ResponseResultHandler OnReadProgress;
		public event ResponseResultHandler OnEditProfile;
		public event ResponseResultHandler OnUpdateGameStats;
		public event ResponseResultHandler OnPackageItem;
		public event ResponseResultHandler OnPaymentDetail;

		/// <summary>
		/// Creates a GameObject with this component on first use and keeps it across scene loads,
		/// so every caller shares one UserSession.
		/// </summary>
		public static MelveLor Instance
		{
			get
			{
				if (MelveLor.instance == null)
				{
					MelveLor.instance = new GameObject("MelveLor").AddComponent<MelveLor>();
					DontDestroyOnLoad(MelveLor.instance.gameObject);
				}
				return MelveLor.instance;
			}
		}

		/// <summary>
		/// Unity calls this once when the component starts. If app_info fails, nothing is stored
		/// and isGetAppInfo stays false. On success, the language lists are read with Newtonsoft
		/// from the JSONObject's text.
		/// </summary>
		private void Start()
		{
			base.StartCoroutine(this.Post<Result>("app_info", this.CreateForm(), delegate(Result result, WWW www)
			{
				if (!result.Succeeded)
				{
					return;
				}
				JSONObject json = new JSONObject(www.text);
				this.App_Name = json.GetField("app_name").str;
				this.App_ID = json.GetField("app_id").str;
				this.Game_ID = json.GetField("game_id").str;
				this.AppId_Android = json.GetField("appid_android").str;
				this.AppId_iOS = json.GetField("appid_ios").str;
				this.VersionAndroid = json.GetField("version_android").str;
				this.VersionIOS = json.GetField("version_ios").str;
				MyLanguage.sLang = JsonConvert.DeserializeObject<ServerLanguages[]>(json.GetField("languages").ToString());
				MyLanguage.gateWayLang = JsonConvert.DeserializeObject<GateWayLanguages[]>(json.GetField("gateway_languages").ToString());
				// The game id from the server is copied into the session.
				this.UserSession.GameId = this.Game_ID;
				this.isGetAppInfo = true;
			}));
		}

		/// <summary>
		/// A refusal is also shown on the login screen when it is open.
		/// </summary>
		public void Login(string userName, string password)
		{
			WWWForm form = this.CreateForm();
			form.AddField("username", userName);
			form.AddField("password", password);
			base.StartCoroutine(this.Post<LoginResult>("login", form, delegate(LoginResult result, WWW www)
			{
				// SetSession takes a RegisterResult, so the login reply type derives from it, and
				// a successful login stores its token and profile.
				this.SetSession(result);
				if (!result.Succeeded && CanvasBraroLin.currentScreen is LoginBrarolinScr)
				{
					LoginBrarolinScr.gI().ShowMesseage(result.Message);
				}
				this.OnLogin?.Invoke(result);
			}));
		}

		/// <summary>
		/// A new account is signed in at once. Empty or null optional values are sent empty. The reply
		/// closes LoadingScr, and a refusal is shown on the register screen when it is open.
		/// </summary>
		public void Register(string userName, string password, string email, string nickName, string countryCode, string phoneNumber, Gender gender, string referralId)
		{
			WWWForm form = this.CreateForm();
			form.AddField("username", userName);
			form.AddField("password", password);
			form.AddField("email", email ?? string.Empty);
			form.AddField("nickname", nickName ?? string.Empty);
			form.AddField("country_code", countryCode ?? string.Empty);
			form.AddField("phone", phoneNumber ?? string.Empty);
			form.AddField("gender", gender.ToString().ToLower());
			form.AddField("referral_id", referralId ?? string.Empty);
			base.StartCoroutine(this.Post<RegisterResult>("register", form, delegate(RegisterResult result, WWW www)
			{
				// The loading screen is closed first, on success and failure alike.
				LoadingScr.gI().Close();
				this.SetSession(result);
				if (!result.Succeeded && CanvasBraroLin.currentScreen is RegisterBrarolinScr)
				{
					RegisterBrarolinScr.gI().ShowMesseage(result.Message);
				}
				this.OnRegister?.Invoke(result);
			}));
		}

		/// <summary>
		/// The session ends here at once; the server is then told to drop its token.
		/// </summary>
		public void LogOut()
		{
			// The form is made before the token is cleared, so the logout request still carries
			// the token; swapping these lines would send an empty session.
			WWWForm form = this.CreateForm();
			this.UserSession.CurrentUser = null;
			this.UserSession.Token = null;
			base.StartCoroutine(this.Post<Result>("logout", form, (result, www) => this.OnLogOut?.Invoke(result)));
		}

		public void EditProfile(string email, string nickName, Gender gender)
		{
			WWWForm form = this.CreateForm();
			form.AddField("email", email);
			form.AddField("nickname", nickName);
			form.AddField("gender", gender.ToString().ToLower());
			base.StartCoroutine(this.Post<ProfileResult>("edit_profile", form, delegate(ProfileResult result, WWW www)
			{
				// Only a successful reply replaces the stored profile.
				if (result.Succeeded)
				{
					this.UserSession.CurrentUser = result.Profile;
				}
				this.OnEditProfile?.Invoke(result);
			}));
		}

		/// <summary>
		/// Saves data and meta, and the file at filePath unless it is empty (sent as base64 with its name).
		/// </summary>
		public void SaveProgressFile(string filePath, string meta, string data)
		{
			WWWForm form = this.CreateForm();
			form.AddField("meta", meta);
			form.AddField("data", data);
			// The file is read whole and synchronously before the request starts, so a missing
			// file throws here.
			if (!string.IsNullOrEmpty(filePath))
			{
				form.AddField("file", Path.GetFileName(filePath));
				form.AddField("file_data", Convert.ToBase64String(File.ReadAllBytes(filePath)));
			}
			base.StartCoroutine(this.Post<SaveProgressResult>("save_progress", form, (result, www) => this.OnSaveProgress?.Invoke(result)));
		}

		/// <summary>
		/// Gets the saved meta, file name and time, and the data only when includeData.
		/// </summary>
		public void GetProgress(bool includeData)
		{
			WWWForm form = this.CreateForm();
			form.AddField("include_data", includeData ? "1" : "0");
			base.StartCoroutine(this.Post<GetProgressResult>("get_progress", form, (result, www) => this.OnGetProgress?.Invoke(result)));
		}

		/// <summary>
		/// Downloads the saved progress file to fullPath, which the result then reports as FullPath.
		/// </summary>
		public void ReadProgress(string fullPath)
		{
			base.StartCoroutine(this.Post<ReadProgressResult>("read_progress", this.CreateForm(), delegate(ReadProgressResult result, WWW www)
			{
				if (result.Succeeded)
				{
					// The reply text is parsed a second time to get file_data, which is
					// base64-decoded and written over fullPath.
					File.WriteAllBytes(fullPath, Convert.FromBase64String(new JSONObject(www.text).GetField("file_data").str));
					result.FullPath = fullPath;
				}
				this.OnReadProgress?.Invoke(result);
			}));
		}

		public void UpdateGameStats(GameStats stats)
		{
			WWWForm form = this.CreateForm();
			// stats.ToJson supplies all the stats as one field.
			form.AddField("stats", stats.ToJson());
			base.StartCoroutine(this.Post<Result>("update_game_stats", form, (result, www) => this.OnUpdateGameStats?.Invoke(result)));
		}

		/// <summary>
		/// An empty segregation lists every unfulfilled exchange of the account.
		/// </summary>
		public void GetUnFullFilledExchanges(string segregation)
		{
			WWWForm form = this.CreateForm();
			form.AddField("segregation", segregation);
			base.StartCoroutine(this.Post<GetUnFullFilledExchangesResult>("get_unfulfilled_exchanges", form, (result, www) => this.OnGetUnFullFilledExchanges?.Invoke(result)));
		}

		public void FullFillExchange(string transactionId)
		{
			WWWForm form = this.CreateForm();
			form.AddField("transaction_id", transactionId);
			base.StartCoroutine(this.Post<FullFillExchangeResult>("fulfill_exchange", form, (result, www) => this.OnFullFillExchange?.Invoke(result)));
		}

		/// <summary>
		/// Every request carries the session token (empty when logged out).
		/// </summary>
		private WWWForm CreateForm()
		{
			WWWForm form = new WWWForm();
			form.AddField("session", this.UserSession.Token ?? string.Empty);
			return form;
		}

		/// <summary>
		/// Failed replies leave the current token and profile untouched.
		/// </summary>
		private void SetSession(RegisterResult result)
		{
			if (result.Succeeded)
			{
				this.UserSession.CurrentUser = result.Profile;
				this.UserSession.Token = result.Session;
			}
		}

		/// <summary>
		/// Posts form to the action's address and hands done the parsed reply and the WWW.
		/// </summary>
		private IEnumerator Post<T>(string action, WWWForm form, Action<T, WWW> done) where T : Result, new()
		{
			// The address is the base plus the action, such as DevServerAddress + 'login', chosen
			// by UseLiveServer at the time of the call.
			WWW www = new WWW((this.UseLiveServer ? MelveLor.LiveServerAddress : MelveLor.DevServerAddress) + action, form);
			yield return www;
			Out.Log("MelveLor " + action + ": " + www.text);
			// done runs inside the coroutine after the reply arrives; WWWParser.Parse builds the
			// result of type T from it.
			done(WWWParser.Parse<T>(www), www);
		}
	}
}
