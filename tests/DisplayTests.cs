/*
 * Exercises the WinForms display controls: the countdown text and its done callback, BlueButton's
 * toggle and radio behaviour, the LED's painted colour, GenericWait's message label and
 * TranslucentFloater's opacity. Two small subclasses expose protected members so the tests can
 * click or activate controls without a mouse.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using SOLLATRA.Display;
using Xunit;

namespace SOLLATRA.Tests
{
    public class DisplayTests
    {
        class ProbeButton : BlueButton
        {
            public ProbeButton(bool checkLike, bool radioLike) : base(checkLike, radioLike) { }
            public bool State { get { return state; } }
            public void ClickIt() { OnClick(EventArgs.Empty); }
        }

        class ProbeFloater : TranslucentFloater
        {
            public void Activate_() { OnActivated(EventArgs.Empty); }
        }

        [Fact]
        public void TimeDisplayShowsMinutesSecondsCentiseconds()
        {
            var display = new GenericWaitTimeDisplay();
            // 83450 ms is 1 min 23.45 s, so the display shows minutes, seconds and hundredths as
            // 01:23:45.
            display.updateTime(83450);
            Assert.Equal("01:23:45", display.Controls[0].Text);
        }

        [Fact]
        public void CountdownRaisesDoneCallback()
        {
            var display = new GenericWaitTimeDisplay();
            bool done = false;
            display.doneCallback += () => done = true;
            display.Start(1, 100);
            // DoEvents pumps the message queue so queued ticks can run on this thread; the loop
            // gives up after five seconds.
            var clock = Stopwatch.StartNew();
            while (!done && clock.ElapsedMilliseconds < 5000)
                Application.DoEvents();
            Assert.True(done);
            Assert.Equal("00:00:00", display.Controls[0].Text);
        }

        [Fact]
        public void ToggleFlipsAndRadioOnlySets()
        {
            var toggle = new ProbeButton(true, false);
            toggle.ClickIt();
            Assert.True(toggle.State);
            toggle.ClickIt();
            Assert.False(toggle.State);

            // A radio-like button stays set after a second click; only SetRadioState clears it.
            var radio = new ProbeButton(false, true);
            radio.ClickIt();
            radio.ClickIt();
            Assert.True(radio.State);
            radio.SetRadioState(false);
            Assert.False(radio.State);

            // With neither flag set, a click leaves state false.
            var plain = new ProbeButton(false, false);
            plain.ClickIt();
            Assert.False(plain.State);
        }

        [Fact]
        public void LedPaintsItsOnColourOnlyWhenOn()
        {
            var led = new LED_ColoredRound { Size = new Size(20, 20) };
            Color off = Centre(led);
            led.On = true;
            Color on = Centre(led);
            // When the LED is on, its centre green channel must rise by more than 50 and exceed
            // red.
            Assert.True(on.G > off.G + 50);
            Assert.True(on.G > on.R);
        }

        /// <summary>
        /// Draws the control into an off-screen bitmap and samples its middle pixel, (10,10) for
        /// the 20x20 LED.
        /// </summary>
        static Color Centre(Control c)
        {
            using (var bmp = new Bitmap(c.Width, c.Height))
            {
                c.DrawToBitmap(bmp, new Rectangle(0, 0, c.Width, c.Height));
                return bmp.GetPixel(c.Width / 2, c.Height / 2);
            }
        }

        [Fact]
        public void GenericWaitShowsTheMessage()
        {
            using (var wait = new GenericWait("Waiting for the tag"))
                Assert.Equal("Waiting for the tag", wait.Controls["MsgLabel"].Text);
        }

        [Fact]
        public void FloaterIsTranslucentOverItsOwnerAndOpaqueOnActivation()
        {
            using (var owner = new Form { StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(0, 0, 300, 300) })
            using (var floater = new ProbeFloater { StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(100, 100, 100, 100) })
            {
                // Parks the mouse at (400,400), outside the owner (0–300) and the floater
                // (100–200), before the opacity checks.
                Cursor.Position = new Point(400, 400);
                floater.Attach(owner);
                // Attach leaves the floater at 0.8; activation raises it to 1.0, and moving it off
                // its owner to (500,500) keeps 1.0.
                Assert.Equal(0.8, floater.Opacity, 2);
                floater.Activate_();
                Assert.Equal(1.0, floater.Opacity, 2);
                floater.Location = new Point(500, 500);
                Assert.Equal(1.0, floater.Opacity, 2);
            }
        }
    }
}
