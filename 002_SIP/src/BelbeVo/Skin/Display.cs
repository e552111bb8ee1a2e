using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelbeVo.Skin
{
	public class Display : Label
	{	
		private Brush messageBrush;
		private Font messageFont;
		private Rectangle messageArea;

		private Brush balanceBrush;
		private Font balanceFont;
		private Rectangle balanceArea;

		private Brush callStateBrush;
		private Font callStateFont;
		private Rectangle callStateArea;

		private Image imgBackground;

		private Icon iconAddressBook, iconSetting, iconSMS, iconAccount, iconHelp, iconURL, iconExit, iconMinimize;

        public Icon iAddress { get { return iconAddressBook; } }
        public Icon iSetting { get { return iconSetting; } }
        public Icon iSMS { get { return iconSMS; } }
        public Icon iAccount { get { return iconAccount; } }
        public Icon iHelp { get { return iconHelp; } }
        public Icon iURL { get { return iconURL; } }
        public Icon iExit { get { return iconExit; } }
        public Icon iMinimize { get { return iconMinimize; } }

		public void BackStep()
		{
			if(number.Length > 0)
			{
				number = number.Substring(0, number.Length - 1);
			}
			message = string.Empty;
			Invalidate(messageArea);
		}

		public void Clear()
		{
			number = string.Empty;
            this.message = string.Empty;
            Invalidate(messageArea);
        }

		private string callState;
		public string CallState
		{	
			set
			{
                this.callState = "Calling from: " + value;
                Invalidate(this.callStateArea);
			}
		}

		private string saldo;
        public string Saldo
        {
            set
            {
                this.saldo = value;
                Invalidate(this.balanceArea);
            }
        }

		private string number;
        public string Number
		{
			get { return number; }
            set
            {   
                this.screensaverReset();
                this.message = string.Empty;
                number = value;
                Invalidate(messageArea);
            }
		}

		public void addChar(char input)
		{
			screensaverReset();
			if(Char.IsLetterOrDigit(input) || "@/:.#*+ ".IndexOf(input) > -1 )
			{
				message = string.Empty;
				number += input;
				Invalidate(messageArea);
			}
		}

		private string message;
        public string Message
        {
            set
            {
                this.message = value;
                Invalidate(this.messageArea);
            }
        }

		private void screensaverReset()
		{ 
		}


		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            if (this.message.Length > 0)
                g.DrawString(message, messageFont, messageBrush, messageArea);
            else
                g.DrawString(number, messageFont, messageBrush, messageArea);
		
			g.DrawString(saldo, balanceFont, balanceBrush, balanceArea);
			g.DrawString(callState, callStateFont, callStateBrush, callStateArea);
		}
		
		
		private void startScreensaver(Object sender, System.EventArgs e)
		{
		}
	}
}
