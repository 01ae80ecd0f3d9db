/*
 * Marquee progress dialog shown during login; callers replace its status line through the
 * write-only SubStatus property.
 */
using System;
using System.Windows.Forms;

namespace Pelratec.BasisTransport
{
    public partial class FormLoginProgress : Form
    {
        public FormLoginProgress()
        {
            InitializeComponent();
        }

        public String SubStatus
        {
            set { labelSubStatus.Text = value; }
        }
    }
}
