/*
 * Builds a skinned push button from one skin XML element and draws it from images instead of the
 * standard look. The constructor reads position, state images, an optional click sound, the
 * required action, a tooltip, the click region, the tab index and the mutex group, taking
 * pictures, sounds and shared groups from the XmlSkin. At run time the mouse handlers switch
 * mouseOver and active, play or stop the sound, and invalidate. Draw then picks one image from
 * those two flags. Buttons that share a mutex group act like radio buttons: pressing one clears
 * Active on the others.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Xml;

using SoundProxy;
using System.Drawing.Drawing2D;
using BelbeVo.Settings;

namespace BelbeVo.Skin
{
    public class Button : System.Windows.Forms.Button
    {
        /// <summary>
        /// Set on mouse enter and cleared on leave; it selects the hoover image when the button is
        /// not active.
        /// </summary>
        private bool mouseOver;
        private string data;
        private System.DateTime mouseUpTime;
        private System.DateTime mouseDownTime;
        /// <summary>
        /// True while the button is held down, or, in keepstate mode, until another member of its
        /// group is pressed; while it holds, Draw shows the click image.
        /// </summary>
        private bool active;
        /// <summary>
        /// Set only when the button joins a mutex group; from then on mouse up leaves active
        /// unchanged.
        /// </summary>
        private bool keepstate_mode;
        /// <summary>
        /// The list is shared by every button with the same group name, as returned by
        /// skin.getMutexGroup.
        /// </summary>
        private ArrayList mutexgroup;
        private bool loopSound = false;

        public string Data { get { return data; } }
        /// <summary>
        /// Both times are stamped by the mouse handlers, so MouseUpTime minus MouseDownTime gives
        /// how long the last press lasted.
        /// </summary>
        public System.DateTime MouseUpTime { get { return mouseUpTime; } }
        public System.DateTime MouseDownTime { get { return mouseDownTime; } }
        public bool Active
        {
            get { return active; }
            // Repaints at once, so a group member switched off by another button's press redraws
            // without its click image.
            set { active = value; Invalidate(); }
        }

        private Image imgNormal, imgHoover, imgClick;
        private SoundBuffer sndClick;
        private string act;
        public string Act { get { return act; } }

        /// <summary>
        /// Throws XmlSkinException when the action name is not a key of actions; a missing position
        /// or action element, or a non-numeric number, also makes construction throw.
        /// </summary>
        public Button(XmlElement em, XmlSkin skin, Hashtable actions)
        {
            // position
            XmlElement position = (XmlElement)em.SelectSingleNode("s:position/s:point", skin.nsmgr);
            Location = new Point(Int32.Parse(position.GetAttribute("x")), Int32.Parse(position.GetAttribute("y")));

            String pictureRef;
            foreach (XmlElement el in em.SelectNodes("s:image", skin.nsmgr))
            {
                pictureRef = ((XmlElement)el.SelectSingleNode("s:picture", skin.nsmgr)).GetAttribute("ref");
                // An image whose which is not normal, click or hoover is ignored; a repeated which
                // keeps the last picture.
                switch (el.GetAttribute("which"))
                {
                    case "normal":
                        imgNormal = (Bitmap)skin.pictures[pictureRef];
                        break;
                    case "click":
                        imgClick = (Bitmap)skin.pictures[pictureRef];
                        break;
                    case "hoover":
                        imgHoover = (Bitmap)skin.pictures[pictureRef];
                        break;
                    default: break;
                }
            }

            // sound
            XmlElement sound = (XmlElement)em.SelectSingleNode("s:sound", skin.nsmgr);
            if (sound != null)
            {
                String refer = sound.GetAttribute("ref");
                String loopattrib = sound.GetAttribute("loop");
                sndClick = (SoundBuffer)skin.sounds[refer];

                // loop is optional; when present it must parse as a boolean, and a looping sound
                // then plays from mouse down until mouse up.
                if (loopattrib.Length > 0)
                {
                    loopSound = bool.Parse(loopattrib);
                }
            }

            // action
            XmlElement action = (XmlElement)em.SelectSingleNode("s:action", skin.nsmgr);
            act = action.GetAttribute("which");
            // The action name selects a Click handler from the caller's table; the trimmed element
            // text is kept as data and exposed through Data.
            if (actions[act] != null)
                Click += (EventHandler)actions[act];
            else
                throw new XmlSkinException("Button with an unknown/unimplemented action '" + act + "'");
            data = action.InnerText.Trim();

            //tooltip
            XmlElement tooltip = (XmlElement)em.SelectSingleNode("s:tooltip", skin.nsmgr);
            if (tooltip != null)
            {
                ToolTip toolTip = new ToolTip();

                toolTip.AutoPopDelay = 5000;
                toolTip.InitialDelay = 100;
                toolTip.ReshowDelay = 500;
                toolTip.ShowAlways = true;

                // Set up the ToolTip text.
                toolTip.SetToolTip(this, tooltip.InnerText.Trim());
            }

            // region
            GraphicsPath buttonArea;
            // Points under s:area, made into a path by the skin, clip the shape that is drawn and
            // clicked; when getPath returns null the button stays rectangular.
            if ((buttonArea = skin.getPath(em.SelectNodes("s:area/s:point", skin.nsmgr))) != null)
            {
                buttonArea.GetBounds();
                Region = new Region(buttonArea);
            }

            // Size follows the first image present in the order normal, click, hoover, and falls
            // back to 10 by 10 pixels.
            if (imgNormal != null)
            {
                Size = imgNormal.Size;
            }
            else if (imgClick != null)
            {
                Size = imgClick.Size;
            }
            else if (imgHoover != null)
            {
                Size = imgHoover.Size;
            }
            else
            {
                Size = new Size(10, 10);
            }


            // tabindex
            XmlElement tabindex = (XmlElement)em.SelectSingleNode("s:tabindex", skin.nsmgr);
            if (tabindex != null)
            {
                TabIndex = Int32.Parse(tabindex.InnerText.Trim());
            }

            // mutexgroup
            String groupName = em.GetAttribute("mutexgroup");
            if (groupName.Length > 0)
            {
                mutexgroup = skin.getMutexGroup(groupName);
                mutexgroup.Add(this);
                keepstate_mode = true;
                // The first button added to a group starts active, so the group shows a selected
                // member from the start.
                if (mutexgroup.Count == 1) active = true;
            }

            ImeMode = ImeMode.NoControl;
        }

        /// <summary>
        /// Click beats hover and hover beats normal; if the chosen image is absent the next one is
        /// tried, and with no images nothing is painted.
        /// </summary>
        protected void Draw(Graphics g)
        {
            if (active && imgClick != null)
            {
                g.DrawImage(imgClick, 0, 0);
            }
            else if (mouseOver && imgHoover != null)
            {
                g.DrawImage(imgHoover, 0, 0);
            }
            else if (imgNormal != null)
            {
                g.DrawImage(imgNormal, 0, 0);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            active = true;

            //make other buttons in my 'mutexgroup' inactive
            if (mutexgroup != null)
            {
                foreach (Button o in mutexgroup)
                {
                    if (o != this) o.Active = false;
                }
            }

            // The click sound plays only when the KeyPressBeep setting is on.
            if (sndClick != null && RegistrySetting.KeyPressBeep)
            {
                sndClick.Play(0, loopSound);
            }

            Invalidate();

            mouseDownTime = DateTime.Now;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Outside a mutex group the button pops back up on release.
            if (!keepstate_mode)
            {
                active = false;
            }

            if (sndClick != null && loopSound)
            {
                sndClick.Stop();
            }

            mouseUpTime = DateTime.Now;

            Invalidate();

            base.OnMouseUp(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Draw(e.Graphics);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            mouseOver = true;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            mouseOver = false;
            Invalidate();
        }

        /// <summary>
        /// Always reads as empty, so the button never carries a caption of its own.
        /// </summary>
        public override string Text
        {
            get { return ""; }
        }
    }
}
